/*
 * Builds the size and shape swap-out rows for a change-service operation, where every source size
 * maps to one target service described by a ServiceGroupStraightInfo. UpdateMappings first
 * disposes the previous rows through the base class's CleanUpMappings. It then adds one size row
 * per non-null source size and one shape row per distinct source profile, choosing each row type
 * from the target's profile type. Finally it publishes the rows to the shared static SizeMappings,
 * sorts the default view, and sends the resulting size maps to FabPartOperation through
 * UpdateNativeMappings.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using Autodesk.Revit.UI.Events;
using FabricationPartBrowser.Modules;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace FabricationPartBrowser.ViewModels
{
	public class FabPartSwapOutSizesForChangeServiceViewModel : FabPartSwapOutSizesViewModel
	{
		public FabPartSwapOutSizesForChangeServiceViewModel() : base()
		{
		}

		public void UpdateMappings(FabricationPartBrowserChangedEventArgs args, ServiceGroupStraightInfo info)
		{
			CleanUpMappings();

			List<KeyValuePair<FabricationPartSizeMap, ISet<FabricationPartSizeMap>>> srcToMapping = args.GetServiceSwapOutSizeMappings().ToList();
			List<SwapOutBase> sizeMappings = new List<SwapOutBase>();
			HashSet<ConnectorProfileType> shapes = new HashSet<ConnectorProfileType>();
			// Position of the current entry in srcToMapping, passed to each size row as its index.
			int count = 0;

			srcToMapping.ForEach((x) =>
			{
				FabricationPartSizeMap srcSize = x.Key;

				if (srcSize != null)
				{
					shapes.Add(srcSize.ProfileType);

					// Product-list targets keep the destination size set from the event args;
					// template targets build their row from the source size and the target info
					// only.
					if (info.IsProductList)
					{
						ISet<FabricationPartSizeMap> destSizes = x.Value;
						sizeMappings.Add(new ProductListSwapOutSize(srcSize, destSizes, count, info));
					}
					else
					{
						// If the target profile is none of Round, Rectangular or Oval, no size row
						// is added for this source, though its shape is still recorded in shapes.
						switch (info.ProfileType)
						{
							case ConnectorProfileType.Round:
							    {
								    sizeMappings.Add(new RoundTemplateSwapOutSize(srcSize, count, info));
								    break;
							    }
							case ConnectorProfileType.Rectangular:
							    {
								    sizeMappings.Add(new RectTemplateSwapOutSize(srcSize, count, info));
								    break;
							    }
							case ConnectorProfileType.Oval:
							    {
								    sizeMappings.Add(new OvalTemplateSwapOutSize(srcSize, count, info));
								    break;
							    }
						}
					}
				}
				// Incremented for null keys too, so count always equals the entry's position in
				// srcToMapping rather than the number of rows added.
				count++;
			});

			// All rows in this view belong to one target service, so the first row's ServiceId
			// stands for all of them; with no rows the shape rows get -1.
			SwapOutBase firstOutSize = sizeMappings.FirstOrDefault();
			int serviceId = firstOutSize == null ? -1 : firstOutSize.ServiceId;

			// shapes is a set, so each source profile gets exactly one shape row. For example,
			// sources Round and Rectangular with a Round target add SwapOutRoundShape and
			// SwapOutRectOrOvalToRoundShape(Rectangular).
			foreach (ConnectorProfileType shape in shapes)
			{
				switch (shape)
				{
					case ConnectorProfileType.Invalid:
					{
						break;
					}
					case ConnectorProfileType.Round:
					{
						if (info.ProfileType == ConnectorProfileType.Round)
							sizeMappings.Add(new SwapOutRoundShape(serviceId, string.Empty));
						else
							sizeMappings.Add(new SwapOutRoundToRectOrOvalShape(serviceId, info.ProfileType));
						
						break;
					}
					case ConnectorProfileType.Rectangular:
					{
						if (info.ProfileType == ConnectorProfileType.Round)
							sizeMappings.Add(new SwapOutRectOrOvalToRoundShape(serviceId, ConnectorProfileType.Rectangular));
						else
							sizeMappings.Add(new SwapOutRectOrOvalShape(serviceId, string.Empty, ConnectorProfileType.Rectangular, info.ProfileType));

						break;
					}
					case ConnectorProfileType.Oval:
					{
						if(info.ProfileType == ConnectorProfileType.Round)
							sizeMappings.Add(new SwapOutRectOrOvalToRoundShape(serviceId, ConnectorProfileType.Oval));
						else
							sizeMappings.Add(new SwapOutRectOrOvalShape(serviceId, string.Empty, ConnectorProfileType.Oval, info.ProfileType));

						break;
					}
				}
			}
			// The list is assigned to the static SizeMappings, which every subclass instance
			// shares.
			SizeMappings = new ObservableCollection<SwapOutBase>(sizeMappings);
			SizeMappingsCollection = CollectionViewSource.GetDefaultView(SizeMappings) as CollectionView;
			SizeMappingsCollection.GroupDescriptions.Clear();
			SizeMappingsCollection.SortDescriptions.Clear();
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("ProfileString", System.ComponentModel.ListSortDirection.Ascending));
			// Descending on a bool puts rows with IsGroupHelper true first within each
			// ProfileString, and larger sizes come before smaller ones.
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("IsGroupHelper", System.ComponentModel.ListSortDirection.Descending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("WidthOrDiameter", System.ComponentModel.ListSortDirection.Descending));
			SizeMappingsCollection.SortDescriptions.Add(new System.ComponentModel.SortDescription("Depth", System.ComponentModel.ListSortDirection.Descending));
			UpdateNativeMappings();
		}
	}
}
