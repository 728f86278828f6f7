using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using ControlCenter;


namespace SpgAsm
{
  /// <summary>
  /// Interaction logic for SpgMain.xaml
  /// </summary>
  public partial class SpgMain : UserControl, IPage, INotifyPropertyChanged
  {
    #region Setup

    /// <summary>
    /// Presenters.
    /// </summary>
    public ObservableCollection<UIElement> Presenters
    {
      get { return _presenters; }
      set { _presenters = value; }
    }
    private ObservableCollection<UIElement> _presenters;


    /// <summary>
    /// Constructor.
    /// </summary>
    public SpgMain()
    {
      _presenters = new ObservableCollection<UIElement>();
      _pagePresenters = new System.Collections.Generic.List<IPagePresenter>();
      _links = new string[10];
      InitializeComponent();
    }


    /// <summary>
    /// Handles the link events.
    /// </summary>
    /// <param name="number"></param>
    public void LinkFired(byte number)
    {
      DataSource ds = (DataSource)DataContext;

      // Link numbers match presenter positions, because AddPage adds a presenter and its link name
      // together. A number past the last presenter is ignored.
      if (_presenters.Count > number)
      {
        ds.CurrentPage = ((PagePresenter)_presenters[number]).ChildPage;
      }
    }
    

    /// <summary>
    /// Checks whether this page can be deactivated.
    /// </summary>
    /// <param name="page">To what page to deactivate. Can be changed.</param>
    /// <returns>Whether this page can be deactivated.</returns>
    public bool IsChangePossible(ref object page)
    {
      // Unsaved changes are left to the child pages' own IsChangePossible.
      return true; // Let any child decide.
    }


    /// <summary>
    /// Gets the name of the page.
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
      return InfraTools.GetString("SpgMainName");
    }


    /// <summary>
    /// Gets the description of the page.
    /// </summary>
    /// <returns></returns>
    public string GetDescription()
    {
      return InfraTools.GetString("SpgMainDescription");
    }


    /// <summary>
    /// Gets the names of the links.
    /// </summary>
    /// <returns></returns>
    public Array GetLinks()
    {
      return _links;
    }


    /// <summary>
    /// Gets the icon representing the page.
    /// </summary>
    /// <returns></returns>
    public BitmapSource GetIcon()
    {
      BitmapImage bi = new BitmapImage();
      bi.BeginInit();
      bi.UriSource = new Uri(Skin.GetSkinPath() + "/cstrgenm.png", UriKind.RelativeOrAbsolute);
      bi.EndInit();

      return bi;
    }


    /// <summary>
    /// The list of pages whose presenters are still used.
    /// </summary>
    private System.Collections.Generic.List<IPagePresenter> _pagePresenters;


    /// <summary>
    /// Gets the presenter for this page.
    /// </summary>
    /// <returns></returns>
    public PagePresenter GetPresenter()
    {
      PagePresenter pp = new PagePresenter();
      pp.ChildPage = this;
      pp.OnRelease += delegate(IPagePresenter target)
      {
        // A released presenter leaves the list so that later Initialize calls do not push links to
        // it.
        _pagePresenters.Remove(target);
      };

      _pagePresenters.Add(pp);

      return pp;
    }

    /// <summary>
    /// Links of the page.
    /// </summary>
    private string[] _links;


    /// <summary>
    /// Initializes the page.
    /// </summary>
    /// <param name="ds">Data source for data binding.</param>
    public void Initialize(DataSource ds)
    {
      this.DataContext = ds;

      // A fresh array holds at most ten names. An eleventh page would overflow it. Presenters
      // handed out earlier still hold the old array, which is why the loop below pushes the new
      // one. The child presenters of an earlier call are dropped, so that none shows twice.
      _links = new string[10];
      _presenters.Clear();
      int index = 0;

      // Call order sets the link numbers: the generator first, then the passwords page. A missing
      // page is skipped, and the next page takes its slot.
      AddPage(ds, "SpgGenerator", ref index);
      AddPage(ds, "SpgPasswords", ref index);

      foreach (IPagePresenter pp in _pagePresenters)
      {
        pp.SetLinks(_links);
      }

      OnPropertyChanged(new PropertyChangedEventArgs("Presenters"));
    }


    /// <summary>
    /// Adds one page to the presenters and the links collection.
    /// </summary>
    /// <param name="ds"></param>
    /// <param name="name"></param>
    /// <param name="index"></param>
    private void AddPage(DataSource ds, string name, ref int index)
    {
      IPage page = ds.GetPage(name);

      if (page != null)
      {
        // Each call asks the child page for a presenter. The Passwords page returns a new one
        // every time.
        _presenters.Add(page.GetPresenter());

        _links[index++] = page.GetName();
      }
    }


    /// <summary>
    /// Called when page becomes visible.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
    {
      FocusHelper.Focus(dash);
    }


    /// <summary>
    /// Property changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;


    /// <summary>
    /// Launches the property changed event.
    /// </summary>
    /// <param name="e"></param>
    public void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, e);
      }
    }


    /// <summary>
    /// Gets the page's reference height.
    /// </summary>
    /// <returns></returns>
    public virtual double GetMaxHeight()
    {
      Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return DesiredSize.Height;
    }


    /// <summary>
    /// Gets the page's reference width.
    /// </summary>
    /// <returns></returns>
    public virtual double GetMaxWidth()
    {
      Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return DesiredSize.Width;
    }


    /// <summary>
    /// Gets this page's id.
    /// </summary>
    /// <returns></returns>
    public virtual string GetId()
    {
      return "SpgMain";
    }


    /// <summary>
    /// Handles the OnActivated event. Also handles the dash key presses as 
    /// they trigger the OnActivated event.
    /// </summary>
    /// <param name="lastPage"></param>
    public virtual void OnActivated(IPage lastPage)
    {
      DataSource ds = (DataSource)DataContext;
      ds.Instructions = string.Empty;
      // Unlike the Passwords page, this always lists Applications. As there, a failed page lookup
      // (GetPage can return null) is swallowed, and Links keeps its earlier value.
      try
      {
        ds.Links =
          "/" + ds.GetPage("StartPage").GetName() + "|StartPage/\r" +
          "\r" +
          "/" + ds.GetPage("Identity").GetName() + "|Identity/\r" +
          "/" + ds.GetPage("Applications").GetName() + "|Applications/\r" +
          "/" + ds.GetPage("Settings").GetName() + "|Settings/\r" +
          "/" + ds.GetPage("Help").GetName() + "|Help/";
      }
      catch (Exception)
      {
      }
    }


    /// <summary>
    /// Indicates whether the Activated event will be called.
    /// </summary>
    /// <returns>True if the Activate event will happen. False otherwise.</returns>
    public virtual bool WillActivate()
    {
      DataSource ds = (DataSource)DataContext;

      // The group stays inactive until the current user is enrolled.
      if (!ds.IsUserEnrolled)
      {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Performs an optional custom action on the page.
    /// </summary>
    /// <param name="param">An optional parameter which depend on the action.</param>
    public virtual void CustomAction(string param)
    {
    }

    /// <summary>
    /// Indicates whether this page is available.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsAvailable()
    {
      return true;
    }
    #endregion
  }
}
