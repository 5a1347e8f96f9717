using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Fabrication;

namespace FabricationPartBrowser.Modules
{
    /// <summary>
    /// A part type swap object.
    /// </summary>
    public class PartTypeSwap : FabricationPartTypeInfo
    {
        /// <summary>
        /// The index if there are multiple.
        /// </summary>
        private readonly int m_index;

        /// <summary>
        /// The name of the journaled combobox.
        /// </summary>
        public string JournalName
        {
            // Each instance gets its own journal name from its index. For example, index 2 gives
            // "InlineFittingsCombo_2". Replacement entries reuse the parent's index, so they carry
            // the parent's name.
            get { return "InlineFittingsCombo_" + m_index; }
        }

        /// <summary>
        /// The part types we can use.
        /// </summary>
        public ObservableCollection<FabricationPartTypeInfo> SwapOuts { get; private set; }

        /// <summary>
        /// The selected type.
        /// </summary>
        public FabricationPartTypeInfo SelectedSwapOut { get; set; }

        /// <summary>
        /// Constructor used for the replacement part types.
        /// </summary>
        /// <param name="partType">The part type that is current.</param>
        /// <param name="index">The index/ordering number for journaling.</param>
        private PartTypeSwap(FabricationPartType partType, int index) : base(partType)
        {
            m_index = index;
        }

        /// <summary>
        /// Initializes an instance of PartTypeSwap.
        /// </summary>
        /// <param name="partType">The part type that is current.</param>
        /// <param name="swapOuts">The replacements for the part.</param>
        /// <param name="index">The index/ordering number for journaling.</param>
        public PartTypeSwap(FabricationPartType partType, IEnumerable<FabricationPartType> swapOuts, int index) : base(partType)
        {
            // The replacement list is built with the private constructor, so replacements never
            // get their own SwapOuts.
            m_index = index;
            List<FabricationPartTypeInfo> list = new List<FabricationPartTypeInfo>();

            foreach (FabricationPartType swapOut in swapOuts)
            {
                PartTypeSwap info = new PartTypeSwap(swapOut, index);
                // The current type is matched by element id. If no replacement has that id,
                // SelectedSwapOut stays null. If several share it, the last one wins.
                if (partType.Id == swapOut.Id)
                {
                    SelectedSwapOut = info;
                }
                list.Add(info);
            }
            // The list is sorted after the selection is made. The selected entry is kept by
            // reference, so it is still the same object inside the sorted collection.
            SwapOuts = new ObservableCollection<FabricationPartTypeInfo>(list.OrderBy(x => x.Description));
        }
    }
}
