/*
 * Builds the size and shape swap-out rows for a change-size operation, where each source size
 * keeps its own service and shape. UpdateMappings disposes the previous rows and adds one size row
 * per non-null source size. While doing so, it records each size's profile under a (service id,
 * service name) key, then adds one shape row per service and profile. The default view over the
 * shared static SizeMappings is grouped and sorted by service name. It relies on m_services having
 * been filled by InitControls, because service names are looked up there.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI.Events;
using FabricationPartBrowser.Modules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace FabricationPartBrowser.ViewModels
{
	public class FabPartSwapOutSizesForChangeSizeViewModel : FabPartSwapOutSizesViewModel
	{
		public FabPartSwapOutSizesForChangeSizeViewModel() : base()
		{

		}

		public void UpdateMappings(FabricationPartBrowserChangedEventArgs args)
		{
			CleanUpMappings();

			List<KeyValuePair<FabricationPartSizeMap, ISet<FabricationPartSizeMap>>> srcToMapping = args.GetServiceSwapOutSizeMappings().ToList();
			List<SwapOutBase> sizeMappings = new List<SwapOutBase>();
			// Keyed by service id and name so rows from different services stay apart; the HashSet
			// value means a profile seen many times for a service gives one shape row.
			Dictionary<Tuple<int, string>, ISet<ConnectorProfileType>> dict = new Dictionary<Tuple<int, string>, ISet<ConnectorProfileType>>();
			// Matches each entry's position in srcToMapping, because it is incremented for null
			// keys as well.
			int count = 0;

			srcToMapping.ForEach((x) =>
			{
				FabricationPartSizeMap srcSize = x.Key;

				if( srcSize != null)
				{
					int serviceId = srcSize.ServiceId;
					// Stays empty when no loaded service has this id, so the row and its group key
					// carry an empty name.
					string serviceName = string.Empty;

					FabricationService service = m_services.FirstOrDefault(y => y.ServiceId == serviceId);
					if (service != null)
						serviceName = service.Name;

					Tuple<int, string> key = Tuple.Create(serviceId, serviceName);

					// The key is added before the profile checks, so a service whose sizes all
					// have other profiles still gets an entry with an empty set and produces no
					// shape rows.
					if (!dict.ContainsKey(key))
						dict.Add(key, new HashSet<ConnectorProfileType>());

					if (srcSize.IsProductList)
					{
						ISet<FabricationPartSizeMap> destSizes = x.Value;
						sizeMappings.Add(new ProductListSwapOutSize(srcSize, destSizes, count, serviceName));

						// Product-list rows record their profile separately here, because the size
						// row itself does not depend on the profile.
						switch (srcSize.ProfileType)
						{
							case ConnectorProfileType.Round:
							    {
								    dict[key].Add(ConnectorProfileType.Round);
								    break;
							    }
							case ConnectorProfileType.Rectangular:
							    {
								    dict[key].Add(ConnectorProfileType.Rectangular);
								    break;
							    }
							case ConnectorProfileType.Oval:
							    {
								    dict[key].Add(ConnectorProfileType.Oval);
                                    break;
							    }
						}
					}
					else
					{
						switch (srcSize.ProfileType)
						{
							case ConnectorProfileType.Round:
							    {
								    sizeMappings.Add(new RoundTemplateSwapOutSize(srcSize, count, serviceName));
								    dict[key].Add(ConnectorProfileType.Round);
								    break;
							    }
							case ConnectorProfileType.Rectangular:
							    {
								    sizeMappings.Add(new RectTemplateSwapOutSize(srcSize, count, serviceName));
								    dict[key].Add(ConnectorProfileType.Rectangular);
								    break;
							    }
							case ConnectorProfileType.Oval:
							    {
								    sizeMappings.Add(new OvalTemplateSwapOutSize(srcSize, count, serviceName));
								    dict[key].Add(ConnectorProfileType.Oval);
								    break;
							    }
						}
					}
				}
				count++;
			} );

			// Dictionary order is not relied on; the sort descriptions below set the display
			// order.
			foreach (KeyValuePair<Tuple<int, string>, ISet<ConnectorProfileType>> kvp in dict)
			{
				int serviceId = kvp.Key.Item1;
				string serviceName = kvp.Key.Item2;

				foreach (ConnectorProfileType shape in kvp.Value)
				{
					switch (shape)
					{
						case ConnectorProfileType.Invalid:
						{
							break;
						}
						case ConnectorProfileType.Round:
						{
							sizeMappings.Add(new SwapOutRoundShape(serviceId, serviceName));
							break;
						}
						case ConnectorProfileType.Rectangular:
						{
                            // Source and target profiles are the same here, because a size change
                            // keeps each part's shape.
                            sizeMappings.Add(new SwapOutRectOrOvalShape(serviceId, serviceName, ConnectorProfileType.Rectangular, ConnectorProfileType.Rectangular));
							break;
						}
						case ConnectorProfileType.Oval:
						{
                            sizeMappings.Add(new SwapOutRectOrOvalShape(serviceId, serviceName, ConnectorProfileType.Oval, ConnectorProfileType.Oval));
							break;
						}
					}
				}
			}
			SizeMappings = new ObservableCollection<SwapOutBase>(sizeMappings);
			SizeMappingsCollection = CollectionViewSource.GetDefaultView(SizeMappings) as CollectionView;
			SizeMappingsCollection.GroupDescriptions.Clear();
			SizeMappingsCollection.SortDescriptions.Clear();
			// Groups rows under one header per ServiceName; the first sort keeps those groups
			// alphabetical. Within a group, rows are sorted by profile, then group-helper rows
			// come first, then larger sizes.
			PropertyGroupDescription pgd = new PropertyGroupDescription("ServiceName");
			SizeMappingsCollection.GroupDescriptions.Add(pgd);
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("ServiceName", System.ComponentModel.ListSortDirection.Ascending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("ProfileString", System.ComponentModel.ListSortDirection.Ascending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("IsGroupHelper", System.ComponentModel.ListSortDirection.Descending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("WidthOrDiameter", System.ComponentModel.ListSortDirection.Descending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("Depth", System.ComponentModel.ListSortDirection.Descending));
		}
    }
}
