/*
 * Shared base for the swap-out size view models. It holds the row list, units and connector domain
 * in static properties that every instance sees. InitControls must run first to load the
 * document's fabrication services and units. Commands bound to view events forward hover
 * information about services, sizes and shapes to FabPartOperation. OnMouseLeave commits a pending
 * text edit. CleanUp and CleanUpMappings dispose the rows and services that the view models
 * create.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.WPFFramework;
using FabricationPartBrowser.Modules;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace FabricationPartBrowser.ViewModels
{
	public abstract class FabPartSwapOutSizesViewModel : ViewModel, System.ComponentModel.INotifyPropertyChanged
	{
		/// <summary>
		/// Remembers the last text box that received a key press, so SyncData can push its text to
		/// the bound row on mouse leave.
		/// </summary>
		private TextBox m_currentTextBox = null;
		private CollectionView m_sizeMappingsCollection = null;
		/// <summary>
		/// Loaded services, ordered by name; null until InitControls finds a fabrication
		/// configuration.
		/// </summary>
		protected ObservableCollection<FabricationService> m_services = null;

		/// <summary>
		/// Static, so both subclasses read and replace the same list; CleanUpMappings on one
		/// instance disposes rows that the other built.
		/// </summary>
		public static ObservableCollection<SwapOutBase> SizeMappings { get; protected set; }
		public static Units Units { get; private set; }
		public static ConnectorDomainType Domain { get; private set; }

		public CollectionView SizeMappingsCollection
		{
			get { return m_sizeMappingsCollection; }
			protected set
			{
				m_sizeMappingsCollection = value;
				NotifyPropertyChanged(nameof(SizeMappingsCollection));
			}
		}

		public FabPartSwapOutSizesViewModel()
		{
			OnMouseEnterExpanderCommand = new DelegateCommand((param) => onMouseEnterExpander(param));
			OnMouseEnterListViewItemCommand = new DelegateCommand((param) => onMouseEnterListViewItem(param));
			OnTextBoxKeyDownCommand = new DelegateCommand((param) => onTextBoxKeyDown(param));
		}

		public ICommand OnMouseEnterExpanderCommand { get; set; }

		public ICommand OnMouseEnterListViewItemCommand { get; set; }

		public ICommand OnTextBoxKeyDownCommand { get; set; }

		/// <summary>
		/// Walks from the hovered expander header Border to its templated ContentPresenter and then
		/// to the TextBlock content. It treats the text as a service name, and returns silently at
		/// any step that does not match.
		/// </summary>
		private void onMouseEnterExpander(object sender)
		{
			Border expanderHeader = sender as Border;
			if (expanderHeader == null)
				return;

			ContentPresenter expanderHeaderContentPresenter = expanderHeader.TemplatedParent as ContentPresenter;
			if (expanderHeaderContentPresenter == null)
				return;

			TextBlock headerTextBlock = expanderHeaderContentPresenter.Content as TextBlock;
			if (headerTextBlock == null)
				return;

			string headerContent = headerTextBlock.Text;
			if (string.IsNullOrWhiteSpace(headerContent))
				return;

			FabricationService service = GetService(headerContent);
			if (service == null)
				return;

			FabPartOperation.OnServiceSwapOutServiceMouseOver(service.ServiceId);
		}

		private void onMouseEnterListViewItem(object sender)
		{
			ListViewItem listViewItem = sender as ListViewItem;
			if (listViewItem == null)
				return;

			SwapOutBase mapping = listViewItem.Content as SwapOutBase;
			if (mapping == null)
				return;

			if (mapping is SwapOutSizeBase)
				FabPartOperation.OnSizeSwapOutMouseOverChanged(mapping as SwapOutSizeBase);
			else if (mapping is SwapOutShape)
				FabPartOperation.OnShapeMouseOverChanged(mapping as SwapOutShape);
		}

		/// <summary>
		/// Only records the text box; the binding is pushed later in SyncData, not on each key
		/// press.
		/// </summary>
		private void onTextBoxKeyDown(object sender)
		{
			if (sender == null)
				return;

			TextBox textbox = sender as TextBox;
			m_currentTextBox = textbox;
		}

		public void InitControls(Document doc, FabricationPartBrowserChangedEventArgs args)
		{
			Units = doc.GetUnits();
			Domain = args.GetServiceSwapOutDomain();

			// The configuration is disposed when this block ends; the services taken from it stay
			// in m_services and are disposed in CleanUp.
			using (FabricationConfiguration fabConfig = FabricationConfiguration.GetFabricationConfiguration(doc))
			{
				if (fabConfig != null)
				{
					IList<FabricationService> loadedServices = fabConfig.GetAllLoadedServices();
					m_services = new ObservableCollection<FabricationService>(loadedServices.OrderBy(x => x.Name));
				}
			}
		}

		/// <summary>
		/// Collects the non-null mappings of all size rows into a set, so equal maps are sent once,
		/// and passes them to FabPartOperation. Shape rows are skipped.
		/// </summary>
		public static void UpdateNativeMappings()
		{
			if (SizeMappings == null)
				return;

			HashSet<FabricationPartSizeMap> maps = new HashSet<FabricationPartSizeMap>();
			foreach (SwapOutBase outSize in SizeMappings)
			{
				SwapOutSizeBase curOutSize = outSize as SwapOutSizeBase;

				if (curOutSize != null)
				{
					FabricationPartSizeMap map = curOutSize.GetMapping();

					if (map != null)
						maps.Add(curOutSize.GetMapping());
				}
			}

			FabPartOperation.OnServiceSwapOutSizeMappingsChange(maps);
		}

		public FabricationService GetService(string name)
		{
			if (m_services == null)
				return null;

			return m_services.FirstOrDefault(x => x.Name == name);
		}

		/// <summary>
		/// Commits any pending text box edit before focus is cleared, then clears the size hover
		/// state.
		/// </summary>
		public void OnMouseLeave()
		{
			SyncData();
			Keyboard.ClearFocus();
			FabPartOperation.OnSizeSwapOutMouseOverChanged(null);
		}

		public void CleanUp()
		{
			CleanUpMappings();

			if (m_services != null)
			{
				m_services.ToList().ForEach((x) => x.Dispose());
				m_services.Clear();
			}
		}

		/// <summary>
		/// UpdateSource pushes the text box's current text into its bound row property.
		/// </summary>
		private void SyncData()
		{
			if (m_currentTextBox == null)
				return;

			BindingExpression bindingExp = m_currentTextBox.GetBindingExpression(TextBox.TextProperty);
			bindingExp.UpdateSource();
		}

		protected void CleanUpMappings()
		{
			if (SizeMappings != null)
			{
				// Cleared before the rows are disposed, so the UI drops its view of the old list
				// first.
				SizeMappingsCollection = null;
				foreach (SwapOutBase sizeMapping in SizeMappings)
				{
					SwapOutSizeBase outSize = sizeMapping as SwapOutSizeBase;
					if (outSize != null)
					{
						if (outSize is ProductListSwapOutSize)
						{
							ProductListSwapOutSize prdSize = outSize as ProductListSwapOutSize;
							if (prdSize.ProductListSizes != null)
							{
								// Product-list rows own nested rows in ProductListSizes, which are
								// disposed and cleared before the owning row.
								foreach (ProductListSwapOutSize prdListOutSize in prdSize.ProductListSizes)
								{
									if (prdListOutSize != null)
										prdListOutSize.Dispose();
								}

								prdSize.ProductListSizes.Clear();
							}
						}

						outSize.Dispose();
					}
				}

				SizeMappings.Clear();
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
	}
}
