using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Fabrication;
using FabricationPartBrowser.Properties;
using FabricationPartBrowser.ViewModels;

namespace FabricationPartBrowser.Modules
{
	#region Part Mapping

	/// <summary>
	/// A swap out object.
	/// </summary>
	public abstract class SwapOutSizeBase : SwapOutBase, IDisposable, INotifyPropertyChanged
	{
		/// <summary>
		/// The mapping that this object represents.
		/// </summary>
		protected FabricationPartSizeMap m_sizeMap;

		/// <summary>
		/// The index if there are multiple.
		/// </summary>
		protected readonly int m_index;

		/// <summary>
		/// The 'type' of swap out. 
		/// </summary>
		protected enum SwapOutTypeEnum
		{
			/// <summary>
			/// The base class with no editing.
			/// </summary>
			Base,
			/// <summary>
			/// The product list editor.
			/// </summary>
			ProductList,
			/// <summary>
			/// A template editor of type rect.
			/// </summary>
			RectTemplate,
			/// <summary>
			/// A template editor of type round.
			/// </summary>
			RoundTemplate,
			/// <summary>
			/// A template editor of type oval.
			/// </summary>
			OvalTemplate,
		}

		/// <summary>
		/// The type of swap out.
		/// </summary>
		protected SwapOutTypeEnum SwapOutType { get; private set; }

		/// <summary>
		/// An event for when a property is changed that the UI should update on.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The size string for the default size.
		/// </summary>
		public String DisplaySize { get; private set; }

        /// <summary>
        /// A helper to determine if we are a group switchout.
        /// </summary>
        public override bool IsGroupHelper
        {
            get { return false; }
        }

        /// <summary>
        /// THe profile type that we are.
        /// </summary>
        public override string ProfileString 
		{
			// This reads the original profile of the size map, not MappedProfileType, so sorting
			// uses the source shape.
			get { return GetProfileTypeName(m_sizeMap.ProfileType); }
		}

		/// <summary>
		/// The old profile type.
		/// </summary>
		public ConnectorProfileType ProfileType
		{
			get { return m_sizeMap.ProfileType; }
		}

		/// <summary>
		/// The width/diamter.
		/// </summary>
		public override double WidthOrDiameter
		{
			// Width and Depth report the original size, not the mapped size. After Dispose,
			// m_sizeMap is null and reading them throws.
			get { return m_sizeMap.WidthDiameter; }
		}

		/// <summary>
		/// The depth.
		/// </summary>
		public override double Depth
		{
			get { return m_sizeMap.Depth; }
		}

		/// <summary>
		/// The name of the first journaled textbox.
		/// </summary>
		public string JournalControlName1
		{
			// The index keeps journal control names distinct. Items built for one list all share
			// the parent's index.
			get { return "SwapOutSizeControl1_" + m_index; }
		}

		/// <summary>
		/// Initializes an instance of SwapOutSizeBase.
		/// </summary>
		/// <param name="sizeMap">The size map for this type.</param>
		/// <param name="type">The type of swap out</param>
		/// <param name="index">The index/ordering number for journaling.</param>
		/// <param name="serviceName">The name of the service.</param>
		protected SwapOutSizeBase(FabricationPartSizeMap sizeMap, SwapOutTypeEnum type, int index, String serviceName) : base(sizeMap.ServiceId, serviceName)
		{
			// This object takes the size map and disposes it in Dispose.
			m_sizeMap = sizeMap;
			DisplaySize = sizeMap.SizeString;
			SwapOutType = type;
			// Every mapped value is seeded from the source, so an untouched mapping maps a size to
			// itself. This changes the passed-in size map.
			m_sizeMap.IsMappedProductList = m_sizeMap.IsProductList;
			m_sizeMap.MappedProfileType = m_sizeMap.ProfileType;
			m_sizeMap.MappedServiceId = m_sizeMap.ServiceId;
			m_sizeMap.MappedDepth = m_sizeMap.Depth;
			m_sizeMap.MappedWidthDiameter = m_sizeMap.WidthDiameter;
			m_index = index;
        }

        /// <summary>
        /// Initializes an instance of SwapOutSizeBase.
        /// </summary>
        /// <param name="sizeMap">The size map for this type.</param>
        /// <param name="type">The type of swap out</param>
        /// <param name="index">The index/ordering number for journaling.</param>
        /// <param name="info">The service group info for this instance.</param>
        protected SwapOutSizeBase(FabricationPartSizeMap sizeMap, SwapOutTypeEnum type, int index, ServiceGroupStraightInfo info) : base(sizeMap.ServiceId, String.Empty)
        {
            // This overload takes the mapped product-list flag, profile and service from the group
            // info. It leaves the mapped depth and width as the size map already holds them, for
            // the subclass to set.
            m_sizeMap = sizeMap;
            DisplaySize = sizeMap.SizeString;
            SwapOutType = type;
            m_sizeMap.IsMappedProductList = info.IsProductList;
            m_sizeMap.MappedProfileType = info.ProfileType;
            m_sizeMap.MappedServiceId = info.ServiceId;
            m_index = index;
        }

        /// <summary>
        /// Disposes the swap out.
        /// </summary>
        public virtual void Dispose()
		{
			// The null check makes repeated Dispose calls harmless. Afterwards, GetMapping returns
			// null.
			if (m_sizeMap != null)
			{
				m_sizeMap.Dispose();
				m_sizeMap = null;
			}
		}

		/// <summary>
		/// Updates the UI when a property is changed.
		/// </summary>
		/// <param name="property">The name of the property.</param>
		public void NotifyPropertyChanged(String property)
		{
			// The event is raised only when a handler is attached.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		#region Resources

		/// <summary>
		/// Gets the mapping created for the fabrication part.
		/// </summary>
		/// <returns>The FabricationPartSizeMap.</returns>
		public FabricationPartSizeMap GetMapping()
		{
			// This returns the held instance itself. It is still owned here and is disposed with
			// this object, so callers must not use it after Dispose.
			return m_sizeMap;
		}

		/// <summary>
		/// Required after any size change to update the native sizes.
		/// </summary>
		protected void UpdateNativeMappings()
		{
			FabPartSwapOutSizesViewModel.UpdateNativeMappings();
		}

		/// <summary>
		/// Creates a string from a number.
		/// </summary>
		/// <param name="number">The number to convert.</param>
		/// <returns>The string created.</returns>
		protected string GetStringFromNumber(double number)
		{
			// Formatting uses the document units held by the view model and a unit type chosen by
			// domain and swap-out type.
			Units currentUnits = FabPartSwapOutSizesViewModel.Units;
			UnitType unitType = GetUnitType();
			return UnitFormatUtils.Format(currentUnits, unitType, number, true, false);
		}

		/// <summary>
		/// Gets the number from a string.
		/// </summary>
		/// <param name="value">The string representation of a number.</param>
		/// <returns>The number the string represents.</returns>
		protected double GetNumberFromString(String value)
		{
			Units currentUnits = FabPartSwapOutSizesViewModel.Units;
			UnitType unitType = GetUnitType();

			// TryParse produces a value in Revit internal units.
			double doubleFtValue;
			if (!UnitFormatUtils.TryParse(currentUnits, unitType, value, out doubleFtValue))
			{
				// A failed parse returns -1 instead of throwing, so a negative result means the
				// input was invalid.
				doubleFtValue = -1;
			}
			return doubleFtValue;
		}

		/// <summary>
		/// Converts the 'type' of number to the Revit UnitType.
		/// </summary>
		/// <returns>The Revit UnitType.</returns>
		protected UnitType GetUnitType()
		{
			UnitType unitType = UnitType.UT_Undefined;
			switch (FabPartSwapOutSizesViewModel.Domain)
			{
				// In the cable tray and conduit domain, rect and oval templates format as cable
				// tray sizes, and the round template as a conduit size. Product-list and base
				// swap-outs stay UT_Undefined.
				case ConnectorDomainType.CableTrayConduit:
					if (SwapOutType == SwapOutTypeEnum.RectTemplate || SwapOutType == SwapOutTypeEnum.OvalTemplate)
					{
						unitType = UnitType.UT_Electrical_CableTraySize;
					}
					else if (SwapOutType == SwapOutTypeEnum.RoundTemplate)
					{
						unitType = UnitType.UT_Electrical_ConduitSize;
					}
					break;
				// HVAC and piping ignore the swap-out type. A domain not listed stays
				// UT_Undefined.
				case ConnectorDomainType.Hvac:
					unitType = UnitType.UT_HVAC_DuctSize;
					break;
				case ConnectorDomainType.Piping:
					unitType = UnitType.UT_PipeSize;
					break;
			}
			return unitType;
		}

		#endregion
	}

	/// <summary>
	/// A swap out object.
	/// </summary>
    public class ProductListSwapOutSize : SwapOutSizeBase
    {
		/// <summary>
		/// The product lists that we can choose from.
		/// </summary>
		public ObservableCollection<ProductListSwapOutSize> ProductListSizes { get; private set; }

		#region Selected

		/// <summary>
		/// The selected item for the UI.
		/// </summary>
		private ProductListSwapOutSize m_selectedProductListItem;

		/// <summary>
		/// The currently selected product list item.
		/// </summary>
		public ProductListSwapOutSize SelectedProductListItem
		{
			get
			{
				return m_selectedProductListItem;
			}
			set
			{
				// Setting null clears the selection without touching the mapping or raising any
				// notification.
				if (value == null)
				{
					m_selectedProductListItem = null;
					return;
				}

				// This is a reference comparison. Re-selecting the same item does no work and
				// sends no notifications.
				if (value != m_selectedProductListItem)
				{
					m_selectedProductListItem = value;

					if (m_sizeMap != null)
					{
						// The product-list flag is set before the item's map is checked. If that
						// map was disposed, only the flag changes and the mapped sizes keep their
						// old values.
						m_sizeMap.IsMappedProductList = true;

						if (m_selectedProductListItem != null && m_selectedProductListItem.m_sizeMap != null)
						{
							m_sizeMap.MappedDepth = m_selectedProductListItem.m_sizeMap.Depth;
							m_sizeMap.MappedWidthDiameter = m_selectedProductListItem.m_sizeMap.WidthDiameter;
						}
					}

					// The UI is notified before the native mappings are refreshed.
					NotifyPropertyChanged("SelectedProductListItem");
					UpdateNativeMappings();
				}
			}
		}

		#endregion

		/// <summary>
		/// Initializes an instance of ProductListSwapOutSize.
		/// </summary>
		/// <param name="sizeMap">The size map for this type.</param>
		/// <param name="productListSizes">The product lists that we can choose from.</param>
		/// <param name="index">The index/ordering number for journaling.</param>
		/// <param name="serviceName">The name of the service.</param>
		public ProductListSwapOutSize(FabricationPartSizeMap sizeMap, ISet<FabricationPartSizeMap> productListSizes, int index, String serviceName) : base(sizeMap, SwapOutTypeEnum.ProductList, index, serviceName)
		{
			// The base constructor runs first and seeds the mapped values. CommonInit then
			// replaces the sizes through the selection.
			CommonInit(sizeMap, productListSizes, index);
		}

        /// <summary>
        /// Initializes an instance of ProductListSwapOutSize.
        /// </summary>
        /// <param name="sizeMap">The size map for this type.</param>
        /// <param name="productListSizes">The product lists that we can choose from.</param>
        /// <param name="index">The index/ordering number for journaling.</param>
        /// <param name="info">The service group info for this instance.</param>
        public ProductListSwapOutSize(FabricationPartSizeMap sizeMap, ISet<FabricationPartSizeMap> productListSizes, int index, ServiceGroupStraightInfo info) : base(sizeMap, SwapOutTypeEnum.ProductList, index, info)
        {
            CommonInit(sizeMap, productListSizes, index);
        }

        /// <summary>
        /// Internal constructor used for selecting the correct values from the model.
        /// </summary>
        /// <param name="sizeMap">The size map for this type.</param>
        /// <param name="index">The index/ordering number for journaling.</param>
        private ProductListSwapOutSize(FabricationPartSizeMap sizeMap, int index) : base(sizeMap, SwapOutTypeEnum.ProductList, index, string.Empty)
		{
		}

		/// <summary>
		/// The code that calls all the work for either constructor.
		/// </summary>
		/// <param name="sizeMap">The size map for this type.</param>
		/// <param name="productListSizes">The product lists that we can choose from.</param>
		/// <param name="index">The index/ordering number for journaling.</param>
		private void CommonInit(FabricationPartSizeMap sizeMap, ISet<FabricationPartSizeMap> productListSizes, int index)
		{
			// Each child wraps a map from productListSizes, so the children take ownership of
			// those maps and dispose them. Building a child also overwrites the Mapped* values of
			// its map with its own sizes.
			ProductListSizes = new ObservableCollection<ProductListSwapOutSize>();
			foreach (FabricationPartSizeMap productListSize in productListSizes)
			{
				ProductListSwapOutSize item = new ProductListSwapOutSize(productListSize, index);
				ProductListSizes.Add(item);

				// Round sizes match on diameter only. Other shapes must match both width and
				// depth.
				if( productListSize.ProfileType == ConnectorProfileType.Round )
				{
					if( FabPartUtility.AlmostEqual(productListSize.WidthDiameter, sizeMap.WidthDiameter))
					{
						// Each match goes through the setter, which updates the mapping and the
						// native sizes. If several items match, the last one wins.
						SelectedProductListItem = item;
					}
				}
				else
				{
					if (FabPartUtility.AlmostEqual(productListSize.Depth, sizeMap.Depth) && FabPartUtility.AlmostEqual(productListSize.WidthDiameter, sizeMap.WidthDiameter))
					{
						SelectedProductListItem = item;
					}
				}
			}

			// we didn't find an exact match, find the next biggest one.
			if (SelectedProductListItem == null)
			{
				// get closest sizes by volume or area.
				List<ProductListSwapOutSize> closest = ProductListSizes.OrderBy(x => Math.Abs(sizeMap.WidthDiameter - x.WidthOrDiameter)).ThenBy(x => Math.Abs(sizeMap.Depth - x.Depth)).ToList();

				// find the smallest bigger in each direction.
				ProductListSwapOutSize smallestBigger = null;
				// Candidates are ordered by width gap, then depth gap, and the first one at least
				// as large in both directions is taken. For example, target 10x6 with 10x4, 12x6
				// and 12x8: the order is 10x4, 12x6, 12x8. 10x4 is too shallow, so 12x6 is chosen.
				ProductListSwapOutSize closestProduct = closest.FirstOrDefault(x =>
				{
					double widthDiff = x.WidthOrDiameter - sizeMap.WidthDiameter;
					if (sizeMap.ProfileType == ConnectorProfileType.Round)
					{
						if (FabPartUtility.AlmostZero(widthDiff) || widthDiff > 0)
						{
							return true;
						}
					}
					else
					{
						double depthDiff = x.Depth - sizeMap.Depth;
						// When the widths are equal, the depth decides. When the depths are equal,
						// the width must be larger.
						if (FabPartUtility.AlmostZero(widthDiff))
						{
							if (FabPartUtility.AlmostZero(depthDiff) || depthDiff > 0)
							{
								return true;
							}
						}
						else if (FabPartUtility.AlmostZero(depthDiff))
						{
							if (widthDiff > 0)
							{
								return true;
							}
						}
						else if (widthDiff > 0 && depthDiff > 0)
						{
							return true;
						}
					}
					return false;
				});

				if (closestProduct != null)
				{
					smallestBigger = closestProduct;
				}

				// we didn't find a close one, just gets the next in line and go.
				else
				{
					// If nothing fits, the nearest size is used even when it is smaller. With an
					// empty list this is null, the selection stays null, and the mapping keeps the
					// base-seeded sizes.
					smallestBigger = closest.FirstOrDefault();
				}

				// select it if we got something.
				SelectedProductListItem = smallestBigger ?? ProductListSizes.FirstOrDefault();
			}
		}

		/// <summary>
		/// Disposes the swap out.
		/// </summary>
		public override void Dispose()
		{
			// Children are created only by CommonInit, so their ProductListSizes is null and they
			// dispose only their own maps.
			if (ProductListSizes != null)
			{
				foreach (ProductListSwapOutSize size in ProductListSizes)
				{
					if (size != null)
					{
						size.Dispose();
					}
				}
				ProductListSizes.Clear();
			}
			// The base is disposed last, so this object's own map is disposed after the children.
			base.Dispose();
		}
	}
	#endregion
}
