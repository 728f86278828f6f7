// The example start: does the control-center host's part for the plug-in's two pages, with the
// host's stand-in in stubs/.
using System;
using System.Windows;
using System.Windows.Controls;
using ControlCenter;
using QlClr.GenPwd;
using SpgAsm;


namespace SpgExample
{
  /// <summary>
  /// Creates the pages, hands them the data source and shows the current page with its links.
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static void Main()
    {
      Application app = new Application();

      DataSource ds = new DataSource();
      ds.IsUserEnrolled = true;
      ds.IdentifiedUser.GeneratedPasswords.Add(new GeneratedPassword("Mail", "q7#Vd2!mRw", "https://mail.example.com", DateTime.Now.AddDays(-12)));
      ds.IdentifiedUser.GeneratedPasswords.Add(new GeneratedPassword("Bank", "Zt9$kLp4&x", "https://bank.example.com", DateTime.Now.AddDays(-3)));
      ds.IdentifiedUser.GeneratedPasswords.Add(new GeneratedPassword("Laptop", "h2@Wn8*sYe", null, DateTime.Now));

      IPage main = new SpgMain();
      IPage passwords = new Passwords();
      ds.AddPage(main);
      ds.AddPage(passwords);
      main.Initialize(ds);
      passwords.Initialize(ds);
      ds.CurrentPage = main;

      // The links above, the current page below; the page's area sets the view size.
      StackPanel links = new StackPanel();
      links.Orientation = Orientation.Horizontal;
      ContentControl area = new ContentControl();
      area.SizeChanged += ds.OnViewSizeChanged;
      DockPanel dock = new DockPanel();
      DockPanel.SetDock(links, Dock.Top);
      dock.Children.Add(links);
      dock.Children.Add(area);
      Show(ds, links, area);

      Window window = new Window();
      window.Title = "Control center";
      window.Width = 640;
      window.Height = 480;
      window.Content = dock;
      app.Run(window);
    }


    /// <summary>
    /// Shows the current page and a button for each of its links.
    /// </summary>
    private static void Show(DataSource ds, Panel links, ContentControl area)
    {
      area.Content = ds.CurrentPage;
      links.Children.Clear();

      Array names = ds.CurrentPage.GetLinks();
      for (int i = 0; i < names.Length; i++)
      {
        string name = names.GetValue(i) as string;
        if (string.IsNullOrEmpty(name))
        {
          continue;
        }

        byte number = (byte)i;
        Button link = new Button();
        link.Content = name;
        link.Margin = new Thickness(4);
        link.Click += delegate
        {
          ds.CurrentPage.LinkFired(number);
          Show(ds, links, area);
        };
        links.Children.Add(link);
      }
    }
  }
}
