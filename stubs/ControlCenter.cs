// Stand-in for the control-center host (assembly ctlcntrv), which can't be had here: only what the
// plug-in's pages call, and what the example needs to do the host's part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using QlClr.GenPwd;


namespace ControlCenter
{
  /// <summary>
  /// A page that the control center shows.
  /// </summary>
  public interface IPage
  {
    void LinkFired(byte number);
    bool IsChangePossible(ref object page);
    string GetName();
    string GetDescription();
    Array GetLinks();
    BitmapSource GetIcon();
    PagePresenter GetPresenter();
    void Initialize(DataSource ds);
    double GetMaxHeight();
    double GetMaxWidth();
    string GetId();
    void OnActivated(IPage lastPage);
    bool WillActivate();
    void CustomAction(string param);
    bool IsAvailable();
  }


  /// <summary>
  /// What a group page sees of a presenter.
  /// </summary>
  public interface IPagePresenter
  {
    void SetLinks(Array links);

    /// <summary>
    /// Raised when the host lets the presenter go.
    /// </summary>
    event Action<IPagePresenter> OnRelease;
  }


  /// <summary>
  /// Shows a page on a dashboard: the stand-in shows the page's name.
  /// </summary>
  public class PagePresenter : ContentControl, IPagePresenter
  {
    /// <summary>
    /// The page that this presenter stands for.
    /// </summary>
    public IPage ChildPage
    {
      get { return _childPage; }
      set
      {
        _childPage = value;
        Content = value.GetName();
      }
    }
    private IPage _childPage;


    /// <summary>
    /// Takes the group page's links; the stand-in shows only the page's name.
    /// </summary>
    /// <param name="links"></param>
    public void SetLinks(Array links)
    {
    }


#pragma warning disable 67 // The stand-in never releases a presenter.
    /// <summary>
    /// Raised when the host lets the presenter go.
    /// </summary>
    public event Action<IPagePresenter> OnRelease;
#pragma warning restore 67
  }


  /// <summary>
  /// Shows a group page's presenters.
  /// </summary>
  public class Dashboard : ItemsControl
  {
  }


  /// <summary>
  /// One of the host's own pages: a plain page that shows its name.
  /// </summary>
  public class HostPage : UserControl, IPage
  {
    #region Setup

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="name"></param>
    public HostPage(string id, string name)
    {
      _id = id;
      Content = name;
    }
    private string _id;

    #endregion Setup


    #region IPage: a plain page

    public void LinkFired(byte number)
    {
    }

    public bool IsChangePossible(ref object page)
    {
      return true;
    }

    public string GetName()
    {
      return (string)Content;
    }

    public string GetDescription()
    {
      return GetName();
    }

    public Array GetLinks()
    {
      return new string[10];
    }

    public BitmapSource GetIcon()
    {
      return null;
    }

    public PagePresenter GetPresenter()
    {
      PagePresenter pp = new PagePresenter();
      pp.ChildPage = this;
      return pp;
    }

    public void Initialize(DataSource ds)
    {
      DataContext = ds;
    }

    public double GetMaxHeight()
    {
      return ActualHeight;
    }

    public double GetMaxWidth()
    {
      return ActualWidth;
    }

    public string GetId()
    {
      return _id;
    }

    public void OnActivated(IPage lastPage)
    {
    }

    public bool WillActivate()
    {
      return true;
    }

    public void CustomAction(string param)
    {
    }

    public bool IsAvailable()
    {
      return true;
    }

    #endregion IPage: a plain page
  }


  /// <summary>
  /// The host's data: its pages, the current page, the view and the identified user.
  /// </summary>
  public class DataSource
  {
    #region Setup

    /// <summary>
    /// Constructor: registers the host's own pages.
    /// </summary>
    public DataSource()
    {
      AddPage(new HostPage("StartPage", "Start"));
      AddPage(new HostPage("Identity", "Identity"));
      AddPage(new HostPage("Applications", "Applications"));
      AddPage(new HostPage("Settings", "Settings"));
      AddPage(new HostPage("Help", "Help"));
    }


    /// <summary>
    /// Registers a page under its id.
    /// </summary>
    /// <param name="page"></param>
    public void AddPage(IPage page)
    {
      _pages[page.GetId()] = page;
    }
    private Dictionary<string, IPage> _pages = new Dictionary<string, IPage>();


    /// <summary>
    /// Gets the page registered under an id, or null.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public IPage GetPage(string id)
    {
      IPage page;
      _pages.TryGetValue(id, out page);
      return page;
    }


    /// <summary>
    /// The page shown. Setting it switches pages: the page left may refuse, or change the target,
    /// and the new page must agree to activate.
    /// </summary>
    public IPage CurrentPage
    {
      get { return _currentPage; }
      set
      {
        object target = value;
        if (value == null || (_currentPage != null && !_currentPage.IsChangePossible(ref target)))
        {
          return;
        }

        IPage next = target as IPage;
        if (next == null || !next.WillActivate())
        {
          return;
        }

        IPage last = _currentPage;
        _currentPage = next;
        next.OnActivated(last);
      }
    }
    private IPage _currentPage;

    #endregion Setup


    #region View

    /// <summary>
    /// The size of the area that shows the current page.
    /// </summary>
    public Size ViewSize { get; private set; }


    /// <summary>
    /// Raised when ViewSize changes.
    /// </summary>
    public event SizeChangedEventHandler ViewSizeChanged;


    /// <summary>
    /// Follows the size of the area that shows the pages.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      ViewSize = e.NewSize;
      if (ViewSizeChanged != null)
      {
        ViewSizeChanged(sender, e);
      }
    }


    /// <summary>
    /// The current page's instructions.
    /// </summary>
    public string Instructions { get; set; }


    /// <summary>
    /// The current page's side links, "/Name|PageId/" entries.
    /// </summary>
    public string Links { get; set; }

    #endregion View


    #region User

    /// <summary>
    /// The product's edition check: the stand-in is never the full version.
    /// </summary>
    public bool IsFullVersion
    {
      get { return false; }
    }


    /// <summary>
    /// Whether the host is going back to an earlier page.
    /// </summary>
    public bool QueryingBackPage { get; set; }


    /// <summary>
    /// Whether the current user is enrolled.
    /// </summary>
    public bool IsUserEnrolled { get; set; }


    /// <summary>
    /// The current user's id.
    /// </summary>
    public string CurrentUserId { get; set; }


    /// <summary>
    /// The identified user.
    /// </summary>
    public User IdentifiedUser
    {
      get { return _identifiedUser; }
    }
    private User _identifiedUser = new User();


    /// <summary>
    /// Whether the user's data is exported after a change: the stand-in has nowhere to export to.
    /// </summary>
    /// <returns></returns>
    public bool CanAutoExportUser()
    {
      return false;
    }


    /// <summary>
    /// Exports the user's data; not reached while CanAutoExportUser answers false.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnAutoExportUser(object sender, EventArgs e)
    {
    }

    #endregion User
  }


  /// <summary>
  /// The host's helpers.
  /// </summary>
  public static class InfraTools
  {
    /// <summary>
    /// The English text of the keys that the pages ask for.
    /// </summary>
    private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
    {
      { "SpgMainName", "Password generator" },
      { "SpgMainDescription", "Generate passwords and keep the ones you made." },
      { "SpgPasswordsName", "Generated passwords" },
      { "SpgPasswordsDescription", "List, copy, open and delete the passwords you generated." },
      { "SpgLinkToGenerator", "Generate a password" },
      { "SavePageConirm", "Apply your changes before leaving this page?" },
      { "Caption", "Control center" },
    };


    /// <summary>
    /// Gets a text by its key.
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetString(string key)
    {
      return Strings[key];
    }


    /// <summary>
    /// Gets a policy; no policy is set here, so the default.
    /// </summary>
    public static T GetPolicy<T>(string name, T defaultValue)
    {
      return defaultValue;
    }


    /// <summary>
    /// Gets a user policy; no policy is set here, so 0.
    /// </summary>
    public static int GetUserPolicy(string name)
    {
      return 0;
    }


    /// <summary>
    /// The sign-in check: the stand-in refuses.
    /// </summary>
    public static bool VerifyUser(string userId)
    {
      return false;
    }


    /// <summary>
    /// Gets the height of the grid's rows that are not star-sized.
    /// </summary>
    /// <param name="grid"></param>
    /// <returns></returns>
    public static double GetFixedGridHeight(Grid grid)
    {
      double height = 0;
      foreach (RowDefinition row in grid.RowDefinitions)
      {
        if (!row.Height.IsStar)
        {
          height += row.ActualHeight;
        }
      }
      return height;
    }
  }


  /// <summary>
  /// The host's native helpers.
  /// </summary>
  public static class UnmanagedUtils
  {
    /// <summary>
    /// Gets the language id of the UI culture.
    /// </summary>
    public static int InfraGetLangId()
    {
      return CultureInfo.CurrentUICulture.LCID;
    }
  }


  /// <summary>
  /// The host's constants.
  /// </summary>
  public static class Constants
  {
    /// <summary>
    /// The name of the policy that holds the upgrade page.
    /// </summary>
    public const string UpgradeWebPage = "UpgradeWebPage";

    /// <summary>
    /// The upgrade page when no policy is set.
    /// </summary>
    public const string UpgradeWebPageDefault = "http://localhost/upgrade";
  }


  /// <summary>
  /// The host's skin.
  /// </summary>
  public static class Skin
  {
    /// <summary>
    /// Gets the folder that holds the icons.
    /// </summary>
    public static string GetSkinPath()
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin");
    }
  }


  /// <summary>
  /// Moves the keyboard focus.
  /// </summary>
  public static class FocusHelper
  {
    /// <summary>
    /// Focuses an element.
    /// </summary>
    public static void Focus(UIElement element)
    {
      element.Focus();
    }
  }
}
