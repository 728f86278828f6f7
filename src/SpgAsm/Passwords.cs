using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Globalization;
using System.Diagnostics;
using System.Collections.ObjectModel;
using ControlCenter;
using QlClr.GenPwd;


namespace SpgAsm
{
  /// <summary>
  /// Summary description for Passwords.xaml
  /// </summary>
  public partial class Passwords : UserControl, IPage, INotifyPropertyChanged
  {
    #region Setup


    public Passwords()
    {
      InitializeComponent();
      RegisterCommands();
      // The link handler is attached in code, after InitializeComponent has created bralazoLink.
      bralazoLink.Click += delegate
      {
        OnBralazoLink();
      };
    }


    /// <summary>
    /// Handles the Link to Bralazo's site.
    /// </summary>
    private void OnBralazoLink()
    {
      CultureInfo ci = new CultureInfo(UnmanagedUtils.InfraGetLangId());
      string webpage = InfraTools.GetPolicy<string>(Constants.UpgradeWebPage, Constants.UpgradeWebPageDefault);
      // Takes the specific form of the UI language. For example, a neutral "fr" becomes
      // "?lang=fr-FR", and "en-US" stays as it is. The query is appended directly, so the policy
      // URL must not already contain a "?".
      Process.Start(webpage + string.Format("?lang={0}", CultureInfo.CreateSpecificCulture(ci.Name).Name));
    }


    /// <summary>
    /// Handles the link fired event.
    /// </summary>
    /// <param name="number"></param>
    public void LinkFired(byte number)
    {
    }

    /// <summary>
    /// Checks whether this page can be deactivated.
    /// </summary>
    /// <param name="page">To what page to deactivate. Can be changed.</param>
    /// <returns>Whether this page can be deactivated.</returns>
    public bool IsChangePossible(ref object page)
    {
      // Pending deletions exist only in ToBeDeleted. Choosing No leaves the page without touching
      // them, and the next activation reloads the list from the user's data. Yes leaves only if
      // Apply succeeds. Cancel, or closing the box, keeps the page.
      if (IsDirty)
      {
        switch (MessageBox.Show(Application.Current.MainWindow, InfraTools.GetString("SavePageConirm"), InfraTools.GetString("Caption"), MessageBoxButton.YesNoCancel))
        {
          case MessageBoxResult.No:
            return true;

          case MessageBoxResult.Yes:
            return Apply();

          case MessageBoxResult.Cancel:
            return false;

          default:
            return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Gets the name of the page.
    /// </summary>
    /// <returns></returns>
    public string GetName()
    {
      return InfraTools.GetString("SpgPasswordsName");
    }

    /// <summary>
    /// Gets the description of the page.
    /// </summary>
    /// <returns></returns>
    public string GetDescription()
    {
      return InfraTools.GetString("SpgPasswordsDescription");
    }

    /// <summary>
    /// Gets the names of the links.
    /// </summary>
    /// <returns></returns>
    public Array GetLinks()
    {
      // Ten empty entries: this page offers no numbered links of its own.
      return new string[10];
    }

    /// <summary>
    /// Gets the icon representing the page.
    /// </summary>
    /// <returns></returns>
    public BitmapSource GetIcon()
    {
      BitmapImage bi = new BitmapImage();
      bi.BeginInit();
      bi.UriSource = new Uri(Skin.GetSkinPath() + "/cstrgenl.png", UriKind.RelativeOrAbsolute);
      bi.EndInit();

      return bi;
    }


    /// <summary>
    /// Gets the presenter for this page.
    /// </summary>
    /// <returns></returns>
    public PagePresenter GetPresenter()
    {
      PagePresenter pp = new PagePresenter();
      pp.ChildPage = this;
      return pp;
    }


    /// <summary>
    /// Initializes the page.
    /// </summary>
    /// <param name="ds">Data source for data binding.</param>
    public void Initialize(DataSource ds)
    {
      this.DataContext = ds;
      ds.ViewSizeChanged += OnViewSizeChanged;
    }


    /// <summary>
    /// Gets the maximum height of the page.
    /// </summary>
    /// <returns></returns>
    public virtual double GetMaxHeight()
    {
      // Measuring against an infinite size yields the content's natural size, not the size it
      // currently gets.
      Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      return DesiredSize.Height;
    }


    /// <summary>
    /// Gets the maximum width of the page.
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
      return "SpgPasswords";
    }


    /// <summary>
    /// Handles the OnActivated event.
    /// </summary>
    /// <param name="lastPage"></param>
    public virtual void OnActivated(IPage lastPage)
    {
      DataSource ds = (DataSource)DataContext;

      // If any page lookup fails (GetPage can return null), the exception is swallowed.
      // Instructions is already cleared, and Links keeps its earlier value.
      try
      {
        ds.Instructions = string.Empty;
        // Each entry is "/Name|PageId/" followed by "\r", and a bare "\r" adds a gap. The "/"
        // after the Applications entry sits inside the conditional, so Settings keeps its leading
        // "/" whether or not Applications is listed. The generator link appears only in the full
        // version.
        ds.Links = "/"
          + ds.GetPage("StartPage").GetName() + "|StartPage/\r"
          + "\r"
          + "/"
          + ds.GetPage("Identity").GetName() + "|Identity/\r"
          + "/"
          + (ds.GetPage("Applications").WillActivate() ? ds.GetPage("Applications").GetName() + "|Applications/\r" + "/" : "")
          + ds.GetPage("Settings").GetName() + "|Settings/\r"
          + "/"
          + ds.GetPage("Help").GetName() + "|Help/\r"
          + "\r"
          + "\r"
          + "/"
          + (ds.IsFullVersion ? InfraTools.GetString("SpgLinkToGenerator") + "|SpgGenerator/" : "");
      }
      catch (Exception)
      {
      }

      // Reloading drops any deletions that were marked but not applied, and clears IsDirty.
      RetrievePasswords();
      OnPropertyChanged("IsFullVersion");
    }


    /// <summary>
    /// Indicates whether the Activated event will be called.
    /// </summary>
    /// <returns>True if the Activate event will happen. False otherwise.</returns>
    public virtual bool WillActivate()
    {
      DataSource ds = (DataSource)DataContext;

      // Conditions are evaluated left to right, so VerifyUser runs only for the full version, when
      // not going back, and when the policy is 1. A failed check keeps the page from activating.
      if (ds.IsFullVersion &&
        !ds.QueryingBackPage &&
        InfraTools.GetUserPolicy("VerifyUserAlways") == 1 &&
        !InfraTools.VerifyUser(ds.CurrentUserId))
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


    /// <summary>
    /// Triggered when a property is changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;


    /// <summary>
    /// Triggers the PropertyChanged event.
    /// </summary>
    /// <param name="name"></param>
    protected void OnPropertyChanged(string name)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }


    #endregion Setup


    #region General props

    /// <summary>
    /// Gets the AS UI password manager contents.
    /// </summary>
    public PasswordsData StoredPasswords
    {
      get { return _storedPasswords; }
    }
    private PasswordsData _storedPasswords;


    /// <summary>
    /// Gets the AS UI password manager contents, the entries of which will be deleted on apply.
    /// </summary>
    public PasswordsData ToBeDeleted
    {
      get { return _toBeDeleted; }
    }
    private PasswordsData _toBeDeleted;


    /// <summary>
    /// Gets all the selected passwords.
    /// </summary>
    public PasswordsData SelectedPasswords
    {
      get
      {
        // Builds a new collection on each read, so changing it does not change the list's
        // selection.
        PasswordsData pd = new PasswordsData();
        foreach (SpgSelector.PasswordInfo pi in listView.SelectedItems)
        {
          pd.Add(pi);
        }
        return pd;
      }

    }


    /// <summary>
    /// Gets the selected password, if only one item is selected.
    /// </summary>
    public SpgSelector.PasswordInfo SelectedPassword
    {
      get
      {
        if (!IsSingleSelected)
        {
          return null;
        }

        return (SpgSelector.PasswordInfo)listView.SelectedItems[0];
      }
    }

    /// <summary>
    /// Tests if only one password is selected.
    /// </summary>
    public bool IsSingleSelected
    {
      get
      {
        return listView.SelectedItems.Count == 1;
      }
    }


    /// <summary>
    /// Tests if at least one password was selected.
    /// </summary>
    public bool IsAnySelected
    {
      get
      {
        return listView.SelectedItems.Count > 0;
      }
    }


    /// <summary>
    /// Gets the width of the Password name item.
    /// </summary>
    public double WidthOfPasswordName
    {
      // The four columns take 20/30/20/30 percent of TotalWidth. For example, an ActualWidth of
      // 510 gives a total of 500 and widths of 100/150/100/150. The setter ignores writes, so the
      // width always follows TotalWidth.
      get { return TotalWidth * 0.20; }
      set { }
    }

    /// <summary>
    /// Gets the width of the Password item.
    /// </summary>
    public double WidthOfPassword
    {
      get { return TotalWidth * 0.30; }
      set { }
    }

    /// <summary>
    /// Gets the width of the DateTime item.
    /// </summary>
    public double WidthOfDateAndTime
    {
      get { return TotalWidth * 0.20; }
      set { }
    }

    /// <summary>
    /// Gets the width of the Web Site item.
    /// </summary>
    public double WidthOfWebSite
    {
      get { return TotalWidth * 0.30; }
      set { }
    }

    /// <summary>
    /// Gets the total width for the items in the list view.
    /// </summary>
    private double TotalWidth
    {
      get
      {
        // The 10 units are kept out of the columns. Clamping at 0 keeps widths from going negative
        // before layout, when ActualWidth is still 0.
        return Math.Max(0, listView.ActualWidth - 10);
      }
    }

    /// <summary>
    /// Gets the available height for this control.
    /// </summary>
    public double MaxViewHeight
    {
      get
      {
        DataSource ds = (DataSource)DataContext;
        // Before Initialize there is no DataContext, so the height is left unbounded.
        if (ds == null)
        {
          return double.PositiveInfinity;
        }

        // The list gets whatever the view height leaves after the fixed-height rows of mainGrid.
        return ds.ViewSize.Height - InfraTools.GetFixedGridHeight(mainGrid);
      }
    }


    /// <summary>
    /// Gets a value indicating whether the page has unsaved settings.
    /// </summary>
    public bool IsDirty
    {
      get { return _dirty; }
      set { _dirty = value; }
    }
    private bool _dirty = false;

    #endregion General props


    #region Commands

    /// <summary>
    /// A command to copy the password into the clipboard.
    /// </summary>
    public static readonly ICommand CopyCmd = new RoutedCommand("Copy", typeof(Passwords));

    /// <summary>
    /// A command to go to the web site.
    /// </summary>
    public static readonly ICommand GoWebCmd = new RoutedCommand("GoWeb", typeof(Passwords));

    /// <summary>
    /// A command to go to the web site via the link.
    /// </summary>
    public static readonly ICommand GoWebViaLinkCmd = new RoutedCommand("GoWebViaLink", typeof(Passwords));

    /// <summary>
    /// A command to delete the selected items.
    /// </summary>
    public static readonly ICommand DeleteCmd = new RoutedCommand("Delete", typeof(Passwords));

    /// <summary>
    /// A command to go to the SPG generator.
    /// </summary>
    public static readonly ICommand GoGeneratorCmd = new RoutedCommand("GoGenerator", typeof(Passwords));

    /// <summary>
    /// A command to apply the changes.
    /// </summary>
    public static readonly ICommand ApplyCmd = new RoutedCommand("Apply", typeof(Passwords));


    /// <summary>
    /// Register the commands.
    /// </summary>
    private void RegisterCommands()
    {
      CommandBindings.Add(new CommandBinding(CopyCmd, OnCopy, CanCopy));
      CommandBindings.Add(new CommandBinding(GoWebCmd, OnGoWeb, CanGoWeb));
      CommandBindings.Add(new CommandBinding(GoWebViaLinkCmd, OnGoWebViaLink));
      CommandBindings.Add(new CommandBinding(DeleteCmd, OnDelete, CanDelete));
      CommandBindings.Add(new CommandBinding(GoGeneratorCmd, OnGoGenerator));
      CommandBindings.Add(new CommandBinding(ApplyCmd, OnApply, CanApply));
    }


    /// <summary>
    /// Handles the Copy command.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCopy(object sender, RoutedEventArgs e)
    {
      SpgSelector.PasswordInfo pi = SelectedPassword;
      if (pi != null)
      {
        Clipboard.SetData(DataFormats.Text, pi.Password);
      }
    }


    /// <summary>
    /// Tests whether the Copy command may execute.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanCopy(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsSingleSelected;
    }

    /// <summary>
    /// Handles the GoWeb command.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGoWeb(object sender, RoutedEventArgs e)
    {
      GoWeb(SelectedPassword);
    }


    /// <summary>
    /// Tests whether the GoWeb command may execute.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanGoWeb(object sender, CanExecuteRoutedEventArgs e)
    {
      try
      {
        // If the check throws, CanExecute keeps its default of false and the command stays
        // disabled.
        e.CanExecute = IsSingleSelected && ((SpgSelector.PasswordInfo)listView.SelectedItems[0]).Record.HasWebSite;
      }
      catch (Exception)
      {
      }
    }


    /// <summary>
    /// Navigates to the first item's web site, if it exists.
    /// </summary>
    /// <returns></returns>
    private bool GoWeb(SpgSelector.PasswordInfo pi)
    {
      if (pi != null && pi.Record.HasWebSite)
      {
        // The shell opens the site string with its associated handler.
        Process.Start(pi.WebSite);
        return true;
      }

      return false;
    }


    /// <summary>
    /// Handles the GoWebViaLink event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGoWebViaLink(object sender, RoutedEventArgs e)
    {
      // The hyperlink sits inside a cell template and has no parameter, so its row is found from
      // the mouse position. When no row is under the pointer, nothing opens.
      Point pointInListView = Mouse.GetPosition(listView);
      DependencyObject rowClicked = listView.InputHitTest(pointInListView) as DependencyObject;
      ListViewItem listViewItemClicked = (ListViewItem)GetDependencyObjectFromVisualTree(rowClicked, typeof(ListViewItem));

      if (listViewItemClicked != null)
      {
        GoWeb((SpgSelector.PasswordInfo)listView.ItemContainerGenerator.ItemFromContainer(listViewItemClicked));
      }
    }


    /// <summary>
    /// Handles the Delete command.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnDelete(object sender, RoutedEventArgs e)
    {
      // Takes a snapshot of the selection first, so the removal loop does not walk SelectedItems
      // while items leave the list's source.
      Collection<SpgSelector.PasswordInfo> toBeRemoved = new Collection<SpgSelector.PasswordInfo>();

      foreach (SpgSelector.PasswordInfo pi in listView.SelectedItems)
      {
        toBeRemoved.Add(pi);
      }

      if (toBeRemoved.Count == 0)
      {
        return;
      }

      foreach (SpgSelector.PasswordInfo pi in toBeRemoved)
      {
        // Nothing is deleted yet. The entry moves from the visible list to ToBeDeleted until
        // Apply.
        _storedPasswords.Remove(pi);
        _toBeDeleted.Add(pi);
      }

      OnPropertyChanged("StoredPasswords");
      OnPropertyChanged("ToBeDeleted");
      // This enables Apply and makes IsChangePossible ask before the page is left.
      IsDirty = true;
    }


    /// <summary>
    /// Tests whether the Delete command may execute.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanDelete(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsAnySelected;
    }


    /// <summary>
    /// Handles the GoGenerator command. It requests the main page to change the 
    /// current page to the SPG generator page, so all the previous actions are undone.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGoGenerator(object sender, RoutedEventArgs e)
    {
      DataSource ds = (DataSource)DataContext;
      ds.CurrentPage = ds.GetPage("SpgGenerator");
    }


    /// <summary>
    /// Handles the Apply command.
    /// </summary>
    /// <returns></returns>
    private bool Apply()
    {
      DataSource ds = (DataSource)DataContext;

      // Stage 1. Delete.
      foreach (SpgSelector.PasswordInfo pi in ToBeDeleted)
      {
        // Deletions go to the user's records one at a time. If one throws, Apply stops there: the
        // export is skipped and ToBeDeleted is not cleared.
        ds.IdentifiedUser.DeleteGeneratedPassword(pi.Record);
      }

      // Stage 2. Auto export.
      if (ds.CanAutoExportUser())
      {
        // The export runs after the deletions so that it reflects them.
        ds.OnAutoExportUser(null, null);
      }

      _toBeDeleted.Clear();
      OnPropertyChanged("ToBeDeleted");

      FocusHelper.Focus(applyButton);

      // Every path that completes returns true. OnApply and IsChangePossible both rely on this
      // result.
      return true;
    }


    /// <summary>
    /// Handles the Apply command.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnApply(object sender, RoutedEventArgs e)
    {
      IsDirty = !Apply();
    }


    /// <summary>
    /// Tests whether the CanApply command may execute.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CanApply(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = IsDirty;
    }

    #endregion Commands



    #region Event Handlers

    /// <summary>
    /// Whether the context menu was opened by the keyboard.
    /// </summary>
    private bool _cmInitiatedByKey;


    /// <summary>
    /// Called when another item was selected.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      OnPropertyChanged("SelectedPasswords");
      OnPropertyChanged("IsSingleSelected");
      OnPropertyChanged("IsAnySelected");
    }


    /// <summary>
    /// Used to select the item that will influence the context menu.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCmOpening(object sender, ContextMenuEventArgs e)
    {
      ListViewItem lvi = null;

      // A menu opened with the Apps key acts on the current selection. A menu opened with the
      // mouse acts on the row under the pointer.
      if (_cmInitiatedByKey)
      {
        lvi = listView.ItemContainerGenerator.ContainerFromItem(listView.SelectedItem) as ListViewItem;
      }

      else
      {
        Point pointInListView = Mouse.GetPosition(listView);
        DependencyObject rowClicked = listView.InputHitTest(pointInListView) as DependencyObject;
        lvi = GetDependencyObjectFromVisualTree(rowClicked, typeof(ListViewItem)) as ListViewItem;
      }

      if (lvi == null)
      {
        // With no row to act on, the menu is suppressed.
        e.Handled = true;
        return;
      }

      // Selecting the row makes the menu's commands, which work on the selection, act on it.
      lvi.IsSelected = true;
    }


    /// <summary>
    /// Gets a parent of some type.
    /// </summary>
    /// <param name="startObject"></param>
    /// <param name="type"></param>
    /// <returns></returns>
    private DependencyObject GetDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
    {
      // Walks up the visual tree and returns the first ancestor of the given type, counting the
      // start object itself. Returns null if there is none or the start is null.
      DependencyObject parent = startObject;
      while (parent != null)
      {
        if (type.IsInstanceOfType(parent))
        {
          break;
        }
        parent = VisualTreeHelper.GetParent(parent);
      }
      return parent;
    }


    /// <summary>
    /// Handles pressing the delete key.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Delete)
      {
        // A RoutedCommand executed without a target routes from the element with keyboard focus,
        // which is inside this control after this KeyUp. OnDelete itself returns early on an empty
        // selection.
        DeleteCmd.Execute(null);
        return;
      }

      if (e.Key == Key.Apps)
      {
        // Set by the Apps key and cleared by a right-button release, so OnCmOpening knows how the
        // menu was opened.
        _cmInitiatedByKey = true;
      }
    }


    /// <summary>
    /// Handles releasing the right mouse button.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      _cmInitiatedByKey = false;
    }



    /// <summary>
    /// Triggered when the size of the list view changed.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // The widths are computed getters, so bindings re-read them only when notified.
      OnPropertyChanged("TotalWidth");
      OnPropertyChanged("WidthOfIcon");
      OnPropertyChanged("WidthOfPasswordName");
      OnPropertyChanged("WidthOfPassword");
      OnPropertyChanged("WidthOfDateAndTime");
      OnPropertyChanged("WidthOfWebSite");
      OnPropertyChanged("WidthOfRegId");
    }


    /// <summary>
    /// Handles the Loaded event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnLoaded(object sender, EventArgs e)
    {
      OnPropertyChanged("MaxViewHeight");
    }


    /// <summary>
    /// Handles the OnViewSizeChanged event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
    {
      OnPropertyChanged("MaxViewHeight");
    }


    /// <summary>
    /// Called when page becomes visible.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnVisibilityChange(object sender, DependencyPropertyChangedEventArgs e)
    {
      FocusHelper.Focus(applyButton);
    }


    #endregion Event Handlers


    #region Overall password management

    /// <summary>
    /// Retrieves the generated passwords that are registered for the current user.
    /// </summary>
    private void RetrievePasswords()
    {
      // New collections replace the old ones, and the notifications below make the bindings pick
      // up the new instances.
      _storedPasswords = new PasswordsData();
      _toBeDeleted = new PasswordsData();

      DataSource ds = (DataSource)DataContext;

      foreach (GeneratedPassword gp in ds.IdentifiedUser.GeneratedPasswords)
      {
        _storedPasswords.Add(new SpgSelector.PasswordInfo(gp));
      }

      OnPropertyChanged("StoredPasswords");
      OnPropertyChanged("ToBeDeleted");
      IsDirty = false;
    }

    #endregion Overall password management
  }
}
