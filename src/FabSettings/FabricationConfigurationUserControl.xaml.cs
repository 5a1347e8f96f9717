using System.Collections.Generic;
using System.Linq;

namespace FabSettings
{
  ///----------------------------------------------------------------------------
  /// <summary>
  /// UI for FabriationServices.
  /// </summary>
  /// <remarks>
  /// This class handles the UI manipulation and events for the FabricationPreferences.
  /// This includes Fabrication Parts databases and which services are loaded.
  /// </remarks>
  ///----------------------------------------------------------------------------
  /// 

  public partial class FabricationConfigurationUserControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
  {
    #region Private Data Members

    /// <summary>
    /// Data structure which stores configuration and services information for each profile.
    /// </summary>
    /// <remarks>
    /// This structure is a dictionary which has fabrication configuration name as its key,
    /// and the value for each key is another dictionary, which contains all the profiles 
    /// for the configuration, and the profile name is the key.
    /// The values in the second dictionary are ConfigureServices.
    /// </remarks>
    private Dictionary<string, Dictionary<string, ConfigureServices>> m_configureServices = new Dictionary<string, Dictionary<string, ConfigureServices>>();

    /// <summary>
    /// Data structure which stores data for available and loaded services in a configuration/profile.
    /// </summary>
    public class ConfigureServices
    {
      public System.Collections.ObjectModel.ObservableCollection<Fabrication.Service> UnloadedServices
      {
        get;
        set; // unloaded services
      }
      public System.Collections.ObjectModel.ObservableCollection<Fabrication.Service> LoadedServices
      {
        get;
        set; // loaded services
      }
    }

    /// <summary>
    /// The current fabrication configuration that is loaded into the document.
    /// </summary>
    /// <remarks>
    /// The value is null if there is no fabrication configuration loaded in the document.
    /// </remarks>
    private Autodesk.Revit.DB.FabricationConfiguration m_fabCfg;

    /// <summary>
    /// Each dialog should only handle its close event once.
    /// </summary>
    /// <remarks>
    /// There is a chance that the dialog box close event will be called twice.
    /// This value can be used to avoid handling the close event more than once.
    /// </remarks>
    public bool mDialogCloseHandled = false;

    /// <summary>
    /// Current Revit transaction.
    /// </summary>
    /// <remarks>
    /// The transaction may be rolled back by the dialog for cancel or window close.
    /// This is the reason it needs to be kept in member data.
    /// </remarks>
    private Autodesk.Revit.DB.Transaction m_transaction = null;

    /// <summary>
    /// Indicates whether or not there currently are any fabrication parts in the document.
    /// </summary>
    private bool m_bHasPartsInDoc = false;

    /// <summary>
    /// Support for dynamically changing services list to avoid triggering fab config change.
    /// </summary>
    private bool m_restrictFabConfigChange = false;
    /// <summary>
    /// This is a using-scope guard. While it is alive, FabConfigurations_SelectionChanged returns
    /// at once, so filling or reselecting the combobox from code does not apply a configuration.
    /// </summary>
    public class RestrictFabConfigChange : System.IDisposable
    {
      private FabricationConfigurationUserControl m_fc;

      public RestrictFabConfigChange(FabricationConfigurationUserControl fc)
      {
        m_fc = fc;
        m_fc.m_restrictFabConfigChange = true;
      }
      public void Dispose()
      {
        m_fc.m_restrictFabConfigChange = false;
      }
    }

    /// <summary>
    /// Support for dynamically changing profiles list to avoid triggering profile change.
    /// </summary>
    private bool m_restrictProfileChange = false;
    /// <summary>
    /// This is a using-scope guard. While it is alive, Profiles_SelectionChanged returns at once,
    /// so rebuilding the profile list from code does not apply a profile.
    /// </summary>
    public class RestrictProfileChange : System.IDisposable
    {
      private FabricationConfigurationUserControl m_fc;

      public RestrictProfileChange(FabricationConfigurationUserControl fc)
      {
        m_fc = fc;
        m_fc.m_restrictProfileChange = true;
      }
      public void Dispose()
      {
        m_fc.m_restrictProfileChange = false;
      }
    }
    #endregion

    #region Constructor and Basic Event Handlers
    /// <summary>
    /// Constructor for the FabricationConfigurationUserControl.
    /// </summary>
    ///<param name="doc">The document to manage the configuration for.</param>
    public FabricationConfigurationUserControl(Autodesk.Revit.DB.Document doc)
    {
      // keep member data
      m_fabCfg = Autodesk.Revit.DB.FabricationConfiguration.GetFabricationConfiguration(doc);

      // check whether there are fabrication parts in the document
      m_bHasPartsInDoc = !m_fabCfg.CanBeSwapped();

      // start a transaction for fabrication settings
      m_transaction = new Autodesk.Revit.DB.Transaction(m_fabCfg.Document, FabricationPartBrowser.Properties.Resources.StringFabricationSettings);
      // One transaction spans the whole dialog. OK_Click commits it, or rolls it back when loading
      // fails, and HandleDialogClose rolls it back if it has not ended. Every SetConfiguration,
      // reload and load/unload made while the dialog is open runs inside it.
      m_transaction.Start();
      
      // initialize UI
      InitializeComponent();
      // Only the list views bind to this control, so their ItemsSource paths resolve to
      // UnloadedServices and LoadedServices.
      UnloadedServicesListView.DataContext = this;
      LoadedServicesListView.DataContext = this;

      // init fabrication configuration combobox
      InitFabConfigurationsComboBox();

      // init profiles combobox
      InitProfilesComboBox();

      // init fab config services
      InitFabConfigServices();

      // Both properties are computed from the current selection and have no setter. Raising the
      // change makes the bindings read the newly chosen collections.
      OnPropertyChanged("UnloadedServices");
      OnPropertyChanged("LoadedServices");

      UpdateAllButtonsUI();
    }

    /// <summary>
    /// Handle fabrication configuration selection changed event.
    /// </summary>
    private void FabConfigurations_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
    {
      // skip the event handling if restricted
      if (m_restrictFabConfigChange) return;

      // set new fabrication configuration
      Autodesk.Revit.DB.FabricationConfigurationInfo selFabCfgInfo = GetFabConfigInfoByName((string)FabConfigurations.SelectedItem);
      if (selFabCfgInfo != null)
      {
        // The profile argument is the same "" that SelectedProfileName returns for the global
        // profile.
        m_fabCfg.SetConfiguration(selFabCfgInfo, "");
        FabConfigDescription.Text = selFabCfgInfo.Description;
      }
      else
      {
        // Index 0 is always the None item, which InitFabConfigurationsComboBox adds first.
        if (FabConfigurations.SelectedIndex == 0) // None
        {
          if (m_fabCfg.GetFabricationConfigurationInfo().IsValid()) // none -> none: without this if condition code will trigger a transaction rollback and cause errors afterwards
            m_fabCfg.SetConfiguration(null, ""); // set fabrication configutation to none
          FabConfigDescription.Text = "";
        }
        else
        {
          // the selected fab cfg has disappeared, there is nothing the user can do
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableTitle);
          mainDialog.MainContent = FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableMain;
          mainDialog.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Close;
          mainDialog.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
          mainDialog.TitleAutoPrefix = false;
          mainDialog.Show();
          // Setting index 0 raises this handler again, which takes the None branch and rebuilds
          // profiles and services. The return stops the rest of this call from running a second
          // time on the missing configuration.
          FabConfigurations.SelectedIndex = 0; // do not use caller, it could be Profiles.SelectionChanged, another bug
          return;
        }
      }

      // remove the error item, if it is in the entries for the user to choose
      // since the new selected fabrication configuration is not an error item any more
      foreach (string item in FabConfigurations.Items)
      {
        // Items is being enumerated, so the break right after Remove is required. Going on with
        // the foreach after the collection changed would throw.
        if (item.Contains(FabricationPartBrowser.Properties.Resources.StringNotFound))
        {
          FabConfigurations.Items.Remove(item);
          break;
        }
      }

      // update profiles combobox
      InitProfilesComboBox();

      // update fabrication configurations combobox (not necessary, already handled)
      // reset loaded/unloaded Services
      InitFabConfigServices();

      OnPropertyChanged("UnloadedServices");
      OnPropertyChanged("LoadedServices");

      // update UI
      UpdateAllButtonsUI();
    }

    /// <summary>
    /// Handle profiles selection changed event.
    /// </summary>
    private void Profiles_SelectionChanged(object sender, System.Windows.RoutedEventArgs e)
    {
      // skip the event handling if restricted
      if (m_restrictProfileChange) return;

      // disable this event handler in the following conditions
      if (IsCurFabConfigNotSet() || IsCurFabConfigNotFound())
        return;

      // set the profile of fabrication configuration
      Autodesk.Revit.DB.FabricationConfigurationInfo selFabCfgInfo = GetFabConfigInfoByName((string)FabConfigurations.SelectedItem);
      // A null result leaves the document profile unchanged. The services are still reloaded for
      // the newly selected profile.
      if (selFabCfgInfo != null)
        m_fabCfg.SetConfiguration(selFabCfgInfo, SelectedProfileName);

      // update services list
      InitFabConfigServices();

      // update the UI
      OnPropertyChanged("UnloadedServices");
      OnPropertyChanged("LoadedServices");
      UpdateAllButtonsUI();
    }

    /// <summary>
    /// Handle add button click event.
    /// </summary>
    private void Add_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      AddSelectedServices();
    }

    /// <summary>
    /// Handle remove button click event.
    /// </summary>
    private void Remove_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      RemoveSelectedServices();
    }

    /// <summary>
    /// Insert Fabrication Service to a Fabrication Service list in order.
    /// </summary>
    private void InternalInsertService(System.Collections.ObjectModel.ObservableCollection<Fabrication.Service> services, Fabrication.Service s)
    {
      // The comparison is culture-sensitive like the default comparer behind OrderBy in
      // FabServices, so inserted items follow the same order as the initial lists.
      System.Comparison<Fabrication.Service> cpr = (s1, s2) =>
      {
        return string.Compare(s1.Name, s2.Name);
      };

      if (services.Count == 0)
      {
        services.Add(s);
        return;
      }

      bool insert = true;
      for (int i = 0; i < services.Count; i++)
      {
        int res = cpr(services[i], s);
        // The new service goes in front of the first existing name that sorts strictly after it,
        // so equal names end up after existing ones. For example, inserting B into A, C, D gives
        // A, B, C, D at index 1. If no name sorts after it, the service is appended.
        if (res >= 1)
        {
          services.Insert(i, s);
          insert = false;
          break;
        }
      }

      if (insert)
        services.Add(s);
    }

    /// <summary>
    /// Handle sync button click event.
    /// </summary>
    private void Sync_Click(object sender, System.Windows.RoutedEventArgs e)
    {

      if (m_fabCfg != null && m_fabCfg.HasValidConfiguration())
      {
        // find the source fabrication configuration, given the fabrication configuration is loaded in current document
        Autodesk.Revit.DB.FabricationConfigurationInfo sourceFabCfgInfo = Autodesk.Revit.DB.FabricationConfigurationInfo.FindSourceFabricationConfiguration(
          m_fabCfg.GetFabricationConfigurationInfo());

        // sourceFabCfgInfo is null if there is no Catalogs.xml configuration files associated with the document
        // it can't be synced - Sync button is disabled in this situation, so following should not be triggered.
        if (null == sourceFabCfgInfo)
        {
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableTitle);
          mainDialog.MainContent = FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableMain;
          mainDialog.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Close;
          mainDialog.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
          mainDialog.TitleAutoPrefix = false;
          mainDialog.Show();
          return;
        }

        // get fabrication configuration version of db loaded in the document
        double curFabCfgVersion = m_fabCfg.GetFabricationConfigurationInfo().Version;

        // get fabrication configuration name of db loaded in the document, to restore selection later
        string curFabCfgName = m_fabCfg.GetFabricationConfigurationInfo().Name;

        // save not found state, to fix an error item later
        bool notFound = (FabConfigurations.SelectedItem.ToString().Contains(FabricationPartBrowser.Properties.Resources.StringNotFound));

        // fabrication configuration versions are different
        // version number in revit database has fabrication configuration name inside, since fabrication configuration name is part of key.
        if (System.Math.Abs(sourceFabCfgInfo.Version - curFabCfgVersion) > double.Epsilon)
        {
          // prompt user to decide whether or not to reload fabrication configuration for sync
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringSyncWithSource);
          mainDialog.MainInstruction = System.String.Format(FabricationPartBrowser.Properties.Resources.StringCongruationVersionAreDifferent,
                sourceFabCfgInfo.Version.ToString(), curFabCfgVersion.ToString());
          mainDialog.TitleAutoPrefix = false;

          mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink1,
              System.String.Format(FabricationPartBrowser.Properties.Resources.StringReloadConfiguration_KeepButton, curFabCfgVersion.ToString()));
          mainDialog.AddCommandLink(Autodesk.Revit.UI.TaskDialogCommandLinkId.CommandLink2,
              System.String.Format(FabricationPartBrowser.Properties.Resources.StringReloadConfiguration_ReloadButton,
              sourceFabCfgInfo.Version.ToString(), curFabCfgVersion.ToString()));

          Autodesk.Revit.UI.TaskDialogResult syncRes = mainDialog.Show();
          // Only an explicit choice of the reload link goes on. The keep link, or closing the
          // prompt, leaves the document as it is. When the versions match there is no prompt and
          // the reload runs straight away.
          if (syncRes != Autodesk.Revit.UI.TaskDialogResult.CommandLink2)
            return; // do not reload
        }


        // reload
        Autodesk.Revit.DB.ConfigurationReloadInfo reloadInfo = new Autodesk.Revit.DB.ConfigurationReloadInfo();
        // The reload runs in a sub-transaction inside m_transaction. A failed or rejected reload
        // is then undone on its own, and the other pending changes of the dialog are kept.
        Autodesk.Revit.DB.SubTransaction subTrans = new Autodesk.Revit.DB.SubTransaction(m_fabCfg.Document);
        subTrans.Start();
        try
        {
          reloadInfo = m_fabCfg.ReloadConfiguration();
        }
        catch(System.Exception)
        {
          subTrans.RollBack();
          refreshFabricationBrowser();
          return;
        }
        if (reloadInfo.ProfileNotAvailable)
        {
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringSyncWithSource);
          mainDialog.MainInstruction = FabricationPartBrowser.Properties.Resources.StringProfileNotAvailableOnReload;
          mainDialog.TitleAutoPrefix = false;
          mainDialog.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
          mainDialog.Show();
          subTrans.RollBack();
          return;
        }
        // The sub-transaction is committed before the disconnect warning is shown, so the
        // disconnects are kept. The warning only informs the user.
        subTrans.Commit();
        if (reloadInfo.Disconnects > 0)
        {
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringSyncWithSource);
          mainDialog.MainInstruction = FabricationPartBrowser.Properties.Resources.StringFabricationDatabaseChangesForcedDisconnect;
          mainDialog.TitleAutoPrefix = false;
          mainDialog.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
          mainDialog.Show();
        }

        // update fab config info dictionary: re-build loaded/unloaded services, re-init profiles combox, re-init loaded/unloaded services list
        // get new fabrication configuration name
        string newFabCfgName = FabConfigName;

        // re-fetch loaded/unloaded fabrication services list, by removing the key.
        m_configureServices.Remove(newFabCfgName);

        // update fabrication configurations combox
        if (curFabCfgName != newFabCfgName)
        {
          // Setting SelectedItem raises FabConfigurations_SelectionChanged, because no
          // RestrictFabConfigChange is active here. That handler rebuilds the profiles and the
          // services for the new name.
          FabConfigurations.SelectedItem = newFabCfgName;
          if (notFound)
          {
            // The cached lists under the old name are dropped as well, because
            // FabConfigureServices strips the not-found suffix and would otherwise find them under
            // the bare name.
            m_configureServices.Remove(curFabCfgName);
            curFabCfgName += FabricationPartBrowser.Properties.Resources.StringNotFound;
            FabConfigurations.Items.Remove(curFabCfgName);
          }
        }

        // update profiles combox
        InitProfilesComboBox();
        // update fabrication services panel
        InitFabConfigServices();

        OnPropertyChanged("UnloadedServices");
        OnPropertyChanged("LoadedServices");

        // update the UI
        UpdateAllButtonsUI();

        // remove the misguiding tooltip
        RemoveToolTip.ToolTip = null;
      }
    }
    #endregion

    #region SelectionChange and MouseDoubleClick Events
    // 1) single item selection in UnloadedServicesListView or LoadedServicesListView will change the Add/Remove button UI
    private void UnloadedServicesListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // update Add button UI
      UpdateAddButton();

      // remove the misguiding tooltip
      RemoveToolTip.ToolTip = null;
    }
    private void LoadedServicesListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // update Remove button UI
      UpdateRemoveButton();
    }

    // 2) double click on an item in UnloadedServicesListView or LoadedServicesListView will move it to loaded or unloaded section
    // mouse double click issues a single click event too, so only a double click on a listviewitem moves services.
    // logic:
    // check whether there is a listviewitem under mouse
    private bool IsClickListViewItem(System.Windows.Controls.ListView lv, object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // check whether the event is clicked on a listviewitem, rather than an empty spot
      var clickedOnListViewItem = false;
      // The walk goes up the visual tree from the element hit until the ListView itself is
      // reached. A double click on empty space or a scrollbar never meets a ListViewItem. The type
      // check is exact, so subclasses of ListViewItem do not count.
      for (System.Windows.DependencyObject originalSource = (System.Windows.DependencyObject)e.OriginalSource;
        originalSource != null && originalSource != lv; originalSource = System.Windows.Media.VisualTreeHelper.GetParent(originalSource))
      {
        if (originalSource.GetType() == typeof(System.Windows.Controls.ListViewItem))
        {
          clickedOnListViewItem = true;
          break;
        }
      }
      return clickedOnListViewItem;
    }
    private void UnloadedServicesListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (IsClickListViewItem(UnloadedServicesListView, sender, e))
        AddSelectedServices();
    }
    private void LoadedServicesListView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (IsClickListViewItem(LoadedServicesListView, sender, e))
        RemoveSelectedServices();
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Add selected services from unloaded to loaded.
    /// </summary>
    private void AddSelectedServices()
    {
      // The enabled state gates double clicks too, so they follow the same rules as the button: a
      // selection must exist and the first selected item must be a service.
      if (Add.IsEnabled)
      {
        // keep up anchor in loaded/unloaded services
        int indexBeforeMove = UnloadedServicesListView.SelectedIndex;

        // add services
        while (UnloadedServicesListView.SelectedItems.Count > 0)
        {
          // move service from unloaded to loaded
          Fabrication.Service selectedService = (Fabrication.Service)(UnloadedServicesListView.SelectedItems[0]);
          UnloadedServices.Remove(selectedService);
          InternalInsertService(LoadedServices, selectedService);
        }

        OnPropertyChanged("UnloadedServices");
        OnPropertyChanged("LoadedServices");

        // fix SelectedIndex
        if (indexBeforeMove >= UnloadedServicesListView.Items.Count)
          indexBeforeMove = UnloadedServicesListView.Items.Count - 1;
        UnloadedServicesListView.SelectedIndex = indexBeforeMove;

        // update button UI, and combox UI
        UpdateConfigurationCombox();
        UpdateProfileCombox();
      }
    }
    /// <summary>
    /// Remove selected services from loaded to unloaded.
    /// </summary>
    private void RemoveSelectedServices()
    {
      // remove selected loadedservices from final loaded but unused services

      // button should be disabled when it is pressed
      if (Remove.IsEnabled)
      {
        // maintain the last selected index
        int indexBeforeDelete = LoadedServicesListView.SelectedIndex;

        // remove all selected services: from loaded services and to unloaded services
        while (LoadedServicesListView.SelectedItems.Count > 0)
        {
          Fabrication.Service selectedService = (Fabrication.Service)LoadedServicesListView.SelectedItems[0];
          // Used services cannot be unloaded. They are deselected instead of moved, which still
          // shrinks SelectedItems, so the loop always ends even when every selected service is in
          // use.
          if (!selectedService.Used)
          {
            LoadedServices.Remove(selectedService);
            InternalInsertService(UnloadedServices, selectedService);
          }
          else
          {
            // Without this deselection, a used service would stay at SelectedItems[0] and the
            // while loop would never end.
            LoadedServicesListView.SelectedItems.Remove(selectedService);
          }
        }

        OnPropertyChanged("UnloadedServices");
        OnPropertyChanged("LoadedServices");

        // fix SelectedIndex
        if (indexBeforeDelete >= LoadedServicesListView.Items.Count)
          indexBeforeDelete = LoadedServicesListView.Items.Count - 1;
        LoadedServicesListView.SelectedIndex = indexBeforeDelete;

        // update button UI, and combox UI
        UpdateConfigurationCombox();
        UpdateProfileCombox();
      }
    }

    /// <summary>
    /// Refresh the part selector with current document, when fabrication configuration is newly created or chosen.
    /// </summary>
    private void refreshFabricationBrowser()
    {
      FabricationPartBrowser.FabPartBrowerPane fpbPane = FabricationPartBrowser.FabPartBrowserApplication.getFabPartBrowerPane();
      if (fpbPane != null && m_fabCfg != null)
      {
        fpbPane.OnFabricationConfigurationChanged(m_fabCfg.Document);
      }
    }

    /// <summary>
    /// Update all button and combox UI when fabrication configuration changes.
    /// </summary>
    private void UpdateAllButtonsUI()
    {
      // update UI for combox
      UpdateConfigurationCombox();
      UpdateProfileCombox();

      // update UI for other buttons and listviews
      // sync button, list view and list item
      if (!m_fabCfg.HasValidConfiguration() || Autodesk.Revit.DB.FabricationConfigurationInfo.FindSourceFabricationConfiguration(m_fabCfg.GetFabricationConfigurationInfo()) == null)
      {
        Sync.IsEnabled = false;
      }
      else
      {
        Sync.IsEnabled = true;
      }

      if (Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
      {
        UnloadedServicesListView.IsEnabled = true;
        LoadedServicesListView.IsEnabled = true;

        // For a not-found configuration nothing new can be loaded, so only the loaded list stays
        // usable for removing.
        if (FabConfigurations.SelectedIndex != -1 && FabConfigName != null)
        {
          var s = FabConfigurations.SelectedItem.ToString();
          if (s != null && s.Contains(FabricationPartBrowser.Properties.Resources.StringNotFound))
            UnloadedServicesListView.IsEnabled = false;
        }
      }
      else
      {
        UnloadedServicesListView.IsEnabled = false;
        LoadedServicesListView.IsEnabled = false;
      }
      
      // update add/remove button, and listview item selection status
      UpdateAddButton();
      UpdateRemoveButton();
    }
    /// <summary>
    /// Update UI for fabrication configuration combobox.
    /// </summary>
    private void UpdateConfigurationCombox()
    {
      // update fabrication configuration UI
      if (m_bHasPartsInDoc)
      {
        // The configuration is locked once the document holds fabrication parts or any service is
        // loaded in the dialog.
        FabConfigurations.IsEnabled = false;
      }
      else if (LoadedServices.Count > 0)
      {
        FabConfigurations.IsEnabled = false;
      }
      else
      {
        FabConfigurations.IsEnabled = true;
      }

      if (FabConfigurations.IsEnabled == false)
        Grid1.ToolTip = FabricationPartBrowser.Properties.Resources.StringConfigurationTooltip;
      else
        Grid1.ToolTip = null;
    }
    /// <summary>
    /// Update UI for profile combobox.
    /// </summary>
    private void UpdateProfileCombox()
    {
      // update profile UI
      // profile is enabled/disabled according to following rules
      // 1. when database loaded in document, and source fabrication configuration is found: profile is ready because profiles can be applied to it
      // 2. when database has fabrication parts: profile can't be changed because fabrication parts may be connected to services which is associated to former profile
      // 3. no loaded services: profile can't be changed since services may change in new profile
      if (!Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
      {
        Profiles.IsEnabled = false;
      }
      else
      {
        if (m_bHasPartsInDoc)
        {
          Profiles.IsEnabled = false;
        }
        else
        {
          if (LoadedServices.Count > 0)
          {
            Profiles.IsEnabled = false;
          }
          else
          {
            Profiles.IsEnabled = true;
          }
        }
      }
    }
    /// <summary>
    /// Update Add button UI according to service selection.
    /// </summary>
    private void UpdateAddButton()
    {
      // disable the add button if no item is selected or if selected service has no children
      Fabrication.Service selectedItem = (UnloadedServicesListView.SelectedItem as Fabrication.Service);
      if (selectedItem == null)
      {
        Add.IsEnabled = false;
      }
      else
      {
        // Only the first selected item is checked, so Add can be enabled with other non-service
        // items also selected.
        Add.IsEnabled = selectedItem.IsService;
      }
    }
    /// <summary>
    /// Update Remove button UI according to service selection.
    /// </summary>
    private void UpdateRemoveButton()
    {
      // disable the remove button if no item is selected or if all selected services are in use
      System.Collections.IList items = LoadedServicesListView.SelectedItems;
      if (items == null || items.Count == 0)
      {
        Remove.IsEnabled = false;
        return;
      }

      // at least one selected unused service
      bool allSelectedUsed = true;
      foreach (Fabrication.Service fabService in items)
      {
        if (!fabService.Used)
        {
          allSelectedUsed = false;
          break;
        }
      }

      // One unused service in the selection is enough to enable Remove. Used ones are skipped by
      // RemoveSelectedServices.
      Remove.IsEnabled = !allSelectedUsed;

      if (Remove.IsEnabled == false)
        RemoveToolTip.ToolTip = FabricationPartBrowser.Properties.Resources.StringRemoveTooltip;
      else
        RemoveToolTip.ToolTip = null;
    }

    /// <summary>
    /// Handle dialog's okay event.
    /// </summary>
    public void OK_Click(object sender, System.Windows.RoutedEventArgs e)
    {
      // Get IDs of loaded and unused services
      System.Collections.Generic.List<int> loadedServicesIDs = new System.Collections.Generic.List<int>();
      foreach (Fabrication.Service serv in this.LoadedServices)
      {
        loadedServicesIDs.Add(serv.Id);
      }
      System.Collections.Generic.List<int> initialLoadedServicesIDs = new System.Collections.Generic.List<int>();
      foreach (Autodesk.Revit.DB.FabricationService service in m_fabCfg.GetAllLoadedServices())
      {
        initialLoadedServicesIDs.Add(service.ServiceId);
      }
      System.Collections.Generic.List<int> unloadIDs = new System.Collections.Generic.List<int>();
      foreach (Fabrication.Service serv in this.UnloadedServices)
      {
        if (initialLoadedServicesIDs.Contains(serv.Id))
        {
          unloadIDs.Add(serv.Id);
        }
      }

      // Load and unload run only when a valid configuration is connected to its source. Otherwise
      // the transaction is just committed below.
      if (m_fabCfg != null && m_fabCfg.HasValidConfiguration() && Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
      {
        // a safeguard which will never happen
        Autodesk.Revit.DB.FabricationConfigurationInfo selFabCfgInfo = GetFabConfigInfoByName((string)FabConfigurations.SelectedItem);
        if (selFabCfgInfo == null)
        {
          // there is nothing the user can do
          Autodesk.Revit.UI.TaskDialog mainDialog = new Autodesk.Revit.UI.TaskDialog(FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableTitle);
          mainDialog.MainContent = FabricationPartBrowser.Properties.Resources.StringFabricationConfigurationNotAvailableMain;
          mainDialog.CommonButtons = Autodesk.Revit.UI.TaskDialogCommonButtons.Close;
          mainDialog.MainIcon = Autodesk.Revit.UI.TaskDialogIcon.TaskDialogIconWarning;
          mainDialog.TitleAutoPrefix = false;
          mainDialog.Show();
          if (Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
          {
            Autodesk.Revit.UI.UIFabricationUtils.RebuildLoadedDatabase(m_fabCfg.Document);
          }
          refreshFabricationBrowser();
          return;
        }

        try
        {
          m_fabCfg.LoadServices(loadedServicesIDs);
        }
        catch
        {
          // services have dependencies, the load were self-rolled-backed, so it needs a rebuild of db
          Autodesk.Revit.DB.FailureHandlingOptions failureHandlingOptions = m_transaction.GetFailureHandlingOptions();
          // Clearing failures after rollback keeps the errors raised by the failed load from being
          // posted once the transaction is rolled back.
          failureHandlingOptions.SetClearAfterRollback(true);
          m_transaction.SetFailureHandlingOptions(failureHandlingOptions);
          m_transaction.RollBack();
          if (Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
          {
            Autodesk.Revit.UI.UIFabricationUtils.RebuildLoadedDatabase(m_fabCfg.Document);
          }
          refreshFabricationBrowser();
          // m_transaction has ended here, so HandleDialogClose skips its own rollback and only
          // rebuilds.
          return; // won't go to Finish anyway
        }

        // unload services
        m_fabCfg.UnloadServices(unloadIDs);
      }

      // close transaction and rebuild loaded database
      // if nobody is loaded, and user unloads everything unused, the db is dirty and need a rebuild
      if (Autodesk.Revit.DB.TransactionStatus.Committed != m_transaction.Commit())
      {
        // A failed commit can leave the loaded database erased, so it is rebuilt and the browser
        // is refreshed.
        if (Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
        {
          Autodesk.Revit.UI.UIFabricationUtils.RebuildLoadedDatabase(m_fabCfg.Document);
          refreshFabricationBrowser();
        }
      }
    }
    /// <summary>
    /// Handle dialog's close event.
    /// </summary>
    /// <remarks>
    /// This method is made public so that the caller can call it in case the
    /// closing event is not properly handled by the owner window.
    /// </remarks>
    public void HandleDialogClose()
    {
      // The close path can run more than once. This flag keeps it from rolling back and rebuilding
      // twice.
      if (mDialogCloseHandled == false)
      {
        // commit or roll back the transaction if it is not ended by okay event
        // if last transaction is dirty, commit can't succeed (by design).
        // set the rollback to true to clear failures so that commit can take effect next time
        if (!m_transaction.HasEnded())
        {
          // Failures are cleared on rollback so that a dirty transaction does not block the next
          // commit.
          Autodesk.Revit.DB.FailureHandlingOptions failureHandlingOptions = m_transaction.GetFailureHandlingOptions();
          failureHandlingOptions.SetClearAfterRollback(true);
          m_transaction.SetFailureHandlingOptions(failureHandlingOptions);
          m_transaction.RollBack();
        }

        // close transaction, rebuild loaded database
        // if loaded database is dirty, the loaded database is erased.
        // so as a safeguard given the unknown effect of the above rollback, rebuild db again.
        if (Autodesk.Revit.UI.UIFabricationUtils.IsFabConfigConnectedToSource(m_fabCfg.Document))
        {
          // The database is rebuilt after every close, even after a commit, so that it is never
          // left erased.
          Autodesk.Revit.UI.UIFabricationUtils.RebuildLoadedDatabase(m_fabCfg.Document);
          refreshFabricationBrowser();
        }

        // don't handle close event more than once
        mDialogCloseHandled = true;
      }
    }
    #endregion

    #region Initialization of UI and Data
    /// <summary>
    /// Initialize fabrication configurations combobox.
    /// </summary>
    private void InitFabConfigurationsComboBox()
    {
      // The flag is set to false on Dispose, not restored to its previous value. Nesting two of
      // these scopes would lift the restriction when the inner one ends.
      using (new RestrictFabConfigChange(this))
      {
        // clear combox items, the default selection is "None"
        FabConfigurations.Items.Clear();

        // add fabrication configuration names to combox
        FabConfigurations.Items.Add(FabricationPartBrowser.Properties.Resources.StringNone);
        System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationConfigurationInfo> configList =
          Autodesk.Revit.DB.FabricationConfigurationInfo.GetAllFabricationConfigurations();
        foreach (Autodesk.Revit.DB.FabricationConfigurationInfo item in configList)
        {
          FabConfigurations.Items.Add(item.Name);
        }

        // set selection according to current fabrication configuration
        // current fabrication configuration is not set
        if (IsCurFabConfigNotSet())
        {
          FabConfigurations.SelectedIndex = 0;
          FabConfigDescription.Text = "";
          return;
        }

        // current fabrication configuration is set, but it is not found
        if (IsCurFabConfigNotFound())
        {
          // add fab cfg name to combobox, and select it
          string fabCfgName = FabConfigName + FabricationPartBrowser.Properties.Resources.StringNotFound;
          // The suffix keeps this item from matching any name in GetAllFabricationConfigurations.
          // GetFabConfigInfoByName then returns null for it, and FabConfigureServices strips the
          // suffix again.
          FabConfigurations.Items.Add(fabCfgName);
          FabConfigurations.SelectedItem = fabCfgName;

          FabConfigDescription.Text = FabricationPartBrowser.Properties.Resources.StringFabConfigDescriptionWhenNotFound;
          return;
        }

        // current fabrication configuration is found
        FabConfigurations.SelectedItem = FabConfigName;
        FabConfigDescription.Text = m_fabCfg.GetFabricationConfigurationInfo().Description;
      }
    }
    /// <summary>
    /// Initialize profiles combobox.
    /// </summary>
    private void InitProfilesComboBox()
    {
      using (new RestrictProfileChange(this))
      {
        // clear profile items, the default selection is "Global Profile"
        Profiles.Items.Clear();

        // set selection according to current fabrication configuration
        // current fabrication configuration is not set
        if (IsCurFabConfigNotSet())
        {
          Profiles.Items.Add(FabricationPartBrowser.Properties.Resources.StringNone);
          Profiles.SelectedIndex = 0;
          return;
        }

        // current fabrication configuration is set, but it is not found
        if (IsCurFabConfigNotFound())
        {
          string profileName = m_fabCfg.GetProfile();
          // An empty profile name means no profile is applied. It is shown as the Global Profile
          // text.
          if (profileName == "") // no profile applied
            profileName = FabricationPartBrowser.Properties.Resources.StringGlobalProfile;
          Profiles.Items.Add(profileName);
          Profiles.SelectedIndex = 0;
          return;
        }

        // current fabrication configuration is found
        // add profiles
        Profiles.Items.Add(FabricationPartBrowser.Properties.Resources.StringGlobalProfile); // default selection
        foreach (string name in m_fabCfg.GetFabricationConfigurationInfo().GetProfiles())
        {
          Profiles.Items.Add(name);
        }

        // set selection
        string curProfileName = m_fabCfg.GetProfile();
        if (curProfileName == "")
        {
          Profiles.SelectedIndex = 0;
        }
        else
        {
          int si = -1;
          // The search starts at 1 to skip the Global Profile placeholder at index 0.
          for (int i = 1; i < Profiles.Items.Count; ++i)
          {
            if (Profiles.Items[i].ToString() == curProfileName)
            {
              si = i;
              break;
            }
          }

          // if database has specific profile, normally it should be found
          // this can only be some hacking code, or an internal error
          if (si == -1)
          {
            // Items.Add returns the index of the new item, so an unlisted document profile is
            // still shown and selected.
            si = Profiles.Items.Add(curProfileName);
          }

          Profiles.SelectedIndex = si;
        }
      }
    }
    /// <summary>
    /// Initialize loaded/unloaded services data for UI.
    /// </summary>
    private void InitFabConfigServices()
    {
      // Lists are built once for each configuration and profile pair and then reused from the
      // cache. Moves made under one profile are therefore still there when the user switches back
      // to it. Sync removes the configuration key to force a rebuild.
      if (!m_configureServices.ContainsKey(FabConfigName) || !m_configureServices[FabConfigName].ContainsKey(SelectedProfileName))
      {
        // add those do not exist
        if (!m_configureServices.ContainsKey(FabConfigName))
          m_configureServices[FabConfigName] = new Dictionary<string, ConfigureServices>();

        // visit all leaf services in fabrication configuration
        ConfigureServices newServices = new ConfigureServices();
        newServices.LoadedServices = new System.Collections.ObjectModel.ObservableCollection<Fabrication.Service>();
        newServices.UnloadedServices = new System.Collections.ObjectModel.ObservableCollection<Fabrication.Service>();

        System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> allServices = FabServices();
        System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> loadedServices = FabLoadedServices();
        System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> usedServices = FabUsedServices();
        // allServices is sorted by name, so both lists start out sorted, and InternalInsertService
        // relies on that order. Loaded and used state are matched by ServiceId, not by name.
        foreach (Autodesk.Revit.DB.FabricationService service in allServices)
        {
          // search for service in loaded
          bool isLoaded = false;
          foreach (Autodesk.Revit.DB.FabricationService s in loadedServices)
          {
            if (service.ServiceId == s.ServiceId)
            {
              isLoaded = true;
              break;
            }
          }

          // search for service in used
          bool isUsed = false;
          foreach (Autodesk.Revit.DB.FabricationService s in usedServices)
          {
            if (service.ServiceId == s.ServiceId)
            {
              isUsed = true;
              break;
            }
          }

          // add the service
          Fabrication.Service serviceItem = new Fabrication.Service(service.ServiceId, service.Name, true);
          serviceItem.Used = isUsed;
          if (isLoaded)
          {
            // Only services loaded in the document get their groups and buttons. A service moved
            // in the dialog keeps whatever Children it had before.
            serviceItem.Children = GetServiceGroups(service);
            newServices.LoadedServices.Add(serviceItem);
          }
          else
          {
            newServices.UnloadedServices.Add(serviceItem);
          }
        }

        // add the ConfigureServices object
        m_configureServices[FabConfigName].Add(SelectedProfileName, newServices);
      }
    }
    #endregion

    #region Getters and Setters
    /// <summary>
    /// Unloaded Services accessor
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Fabrication.Service> UnloadedServices
    {
      get
      {
        // This resolves to the cached collection for the current configuration and profile, so it
        // changes whenever either combobox does.
        return FabConfigureServices.UnloadedServices;
      }
    }

    /// <summary>
    /// Loaded Services accessor
    /// </summary>
    public System.Collections.ObjectModel.ObservableCollection<Fabrication.Service> LoadedServices
    {
      get
      {
        return FabConfigureServices.LoadedServices;
      }
    }

    /// <summary>
    /// The source name of fabrication configuration.
    /// </summary>
    private string FabConfigName
    {
      get
      {
        // The source name is used when the source is found, and otherwise the name stored in the
        // document. Cache keys and combobox selection depend on this choice.
        Autodesk.Revit.DB.FabricationConfigurationInfo info = Autodesk.Revit.DB.FabricationConfigurationInfo.FindSourceFabricationConfiguration(m_fabCfg.GetFabricationConfigurationInfo());
        if (info != null)
          return info.Name;
        return m_fabCfg.GetFabricationConfigurationInfo().Name;
      }
    }
    /// <summary>
    /// The profile name currently selected in profiles combobox.
    /// </summary>
    private string SelectedProfileName
    {
      get
      {
        // The Global Profile placeholder at index 0 maps to "". The same value is used as the
        // cache key and passed to SetConfiguration.
        if (Profiles.SelectedIndex == 0 && Profiles.SelectedItem.ToString() == FabricationPartBrowser.Properties.Resources.StringGlobalProfile)
          return "";
        else
        {
          // With no selection the empty profile name is used, the same as for the global profile.
          if (Profiles.SelectedItem == null)
            return "";
          else
            return Profiles.SelectedItem.ToString();
        }
      }
    }
    /// <summary>
    /// The ConfigureServices object for current fabrication configuration and profile.
    /// </summary>
    private ConfigureServices FabConfigureServices
    {
      get
      {
        string configurationName = FabConfigName;

        // if it is an error item, take the original name
        if (FabConfigurations.SelectedIndex != -1 && FabConfigName != null)
        {
          string itemName = FabConfigurations.SelectedItem.ToString();
          if (itemName != null && itemName.Contains(FabricationPartBrowser.Properties.Resources.StringNotFound))
          {
            int index = itemName.IndexOf(FabricationPartBrowser.Properties.Resources.StringNotFound);
            if (index != -1)
              configurationName = itemName.Substring(0, index);
          }
        }

        // at theory this return should always succeed since we've inserted the dictionary elements when we refreshed UI according to seleection
        if (!m_configureServices.ContainsKey(configurationName))
          return null;

        if (!m_configureServices[configurationName].ContainsKey(SelectedProfileName))
          return null;

        return m_configureServices[configurationName][SelectedProfileName];
      }
    }
    /// <summary>
    /// All services fetcher.
    /// </summary>
    private System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> FabServices()
    {
      System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService> fabServices = null;
      if (m_fabCfg != null && m_fabCfg.HasValidConfiguration())
      {
        // The lists are sorted by name so the two collections start ordered for
        // InternalInsertService. An unset configuration gives an empty list, not null.
        fabServices = m_fabCfg.GetAllServices().OrderBy(x => x.Name).ToList();
      }
      else
        fabServices = new System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService>();
      return fabServices;
    }
    /// <summary>
    /// Loaded services fetcher.
    /// </summary>
    private System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> FabLoadedServices()
    {
      System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService> fabServices = null;
      if (m_fabCfg != null && m_fabCfg.HasValidConfiguration())
      {
        fabServices = m_fabCfg.GetAllLoadedServices().OrderBy(x => x.Name).ToList();
      }
      else
        fabServices = new System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService>();
      return fabServices;
    }
    /// <summary>
    /// Used services fetcher.
    /// </summary>
    private System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationService> FabUsedServices()
    {
      System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService> fabServices = null;
      if (m_fabCfg != null && m_fabCfg.HasValidConfiguration())
      {
        fabServices = m_fabCfg.GetAllUsedServices().OrderBy(x => x.Name).ToList();
      }
      else
        fabServices = new System.Collections.Generic.List<Autodesk.Revit.DB.FabricationService>();
      return fabServices;
    }
    /// <summary>
    /// Service groups fetcher.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceGroup> GetServiceGroups(Autodesk.Revit.DB.FabricationService fabService)
    {
      System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceGroup> groups =
        new System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceGroup>();
      // One ServiceGroup is built for each group index, from 0 to GroupCount - 1, each with its
      // buttons below it.
      int count = fabService.GroupCount;
      for (int iGrp = 0; iGrp < count; iGrp++)
      {
        Fabrication.ServiceGroup group = new Fabrication.ServiceGroup(fabService, iGrp);
        group.Children = GetServiceButtons(fabService, iGrp);
        groups.Add(group);
      }
      return groups;
    }
    /// <summary>
    /// Service buttons fetcher.
    /// </summary>
    private System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceButton> GetServiceButtons(
      Autodesk.Revit.DB.FabricationService fabService, int groupIndex)
    {
      System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceButton> buttons =
        new System.Collections.ObjectModel.ObservableCollection<Fabrication.ServiceButton>();
      int count = fabService.GetButtonCount(groupIndex);
      for (int iBtn = 0; iBtn < count; iBtn++)
      {
        Autodesk.Revit.DB.FabricationServiceButton btn = fabService.GetButton(groupIndex, iBtn);
        Fabrication.ServiceButton button = new Fabrication.ServiceButton(btn);
        buttons.Add(button);
      }
      return buttons;
    }
    /// <summary>
    /// Fabrication configuration info query.
    /// </summary>
    private Autodesk.Revit.DB.FabricationConfigurationInfo GetFabConfigInfoByName(string name)
    {
      Autodesk.Revit.DB.FabricationConfigurationInfo info = null;

      System.Collections.Generic.IList<Autodesk.Revit.DB.FabricationConfigurationInfo> infoList = Autodesk.Revit.DB.FabricationConfigurationInfo.GetAllFabricationConfigurations();
      foreach (Autodesk.Revit.DB.FabricationConfigurationInfo it in infoList)
      {
        // The name match is exact and case-sensitive. A not-found item with its suffix never
        // matches.
        if (it.Name == name)
        {
          info = it;
          break;
        }
      }

      return info;
    }
    /// <summary>
    /// Check whether current fabrication configuration is not found.
    /// </summary>
    private bool IsCurFabConfigNotFound()
    {
      // An unset configuration reports false here, so "not set" and "not found" never hold at the
      // same time.
      if (!m_fabCfg.HasValidConfiguration())
        return false;
      return Autodesk.Revit.DB.FabricationConfigurationInfo.FindSourceFabricationConfiguration(m_fabCfg.GetFabricationConfigurationInfo()) == null;
    }
    /// <summary>
    /// Check whether current fabrication configuration is not set.
    /// </summary>
    private bool IsCurFabConfigNotSet()
    {
      return !m_fabCfg.HasValidConfiguration();
    }
    #endregion

    #region INotifyPropertyChanged Members
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region Dialog Window Events
    public void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // This delegates to HandleDialogClose, whose flag keeps a second closing event from doing
      // the work again.
      HandleDialogClose();
    }
    #endregion  
  }
}
