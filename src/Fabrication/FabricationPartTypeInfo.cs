using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;

namespace Fabrication
{
    /// <summary>
    /// Defines a view of a FabPartType to a specific Fabrication Part Browser UI element
    /// </summary>
    public class FabricationPartTypeInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Wrapped part type. It is null when the constructor was given null.
        /// </summary>
        public FabricationPartType fabPartType;

        public int TypeId
        { get; set; }

        public string Description
        { get; set; }

        /// <summary>
        /// Returns a customized preview image for a FabricationPartType if available via an add-on, otherwise the preview image of the underlying family
        /// </summary>
        public ImageSource PartTypeImage
        {
            // A new 64x64 preview is requested and converted on every read, and the bitmap is
            // disposed afterwards. Returns null when there is no part type or no image.
            get
            {
                if (fabPartType != null)
                {
                    var size = new System.Drawing.Size(64, 64);
                    using (Bitmap image = fabPartType.GetPreviewImage(size))
                    {
                        if (image != null)
                        {
                            BitmapSource convertedPartTypeImage
                                = FabricationPartBrowser.FabPartUtility.ChangeBitmapToImageSource(image) as BitmapSource;

                            if (convertedPartTypeImage != null)
                            {
                                return convertedPartTypeImage;
                            }
                        }
                    }
                }

                return null;
            }
        }

        //UI related parameters

        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Determines if the part checkbox should be visible
        /// </summary>
        public Visibility ShowCheckBox
        {
            get
            {
                return m_visibleCheckBox;
            }
            set
            {
                if (value != m_visibleCheckBox)
                {
                    m_visibleCheckBox = value;
                    OnPropertyChanged("ShowCheckBox");
                }
            }
        }
        private Visibility m_visibleCheckBox;

        /// <summary>
        /// Determines if the part checkbox should be enabled
        /// </summary>
        public Boolean EnableCheckBox
        {
            get
            {
                return m_enableCheckBox;
            }
            set
            {
                if (value != m_enableCheckBox)
                {
                    m_enableCheckBox = value;
                    OnPropertyChanged("EnableCheckBox");
                }
            }
        }
        private Boolean m_enableCheckBox;

        /// <summary>
        /// Determines if the part 'blob' - a graphic representation of the type of part should be visible
        /// </summary>
        public Visibility IsPartBlobVisible
        {
            get
            {
                return m_isPartBlobVisible;
            }
            set
            {
                if (value != m_isPartBlobVisible)
                {
                    m_isPartBlobVisible = value;
                    OnPropertyChanged("IsPartBlobVisible");
                }
            }
        }
        private Visibility m_isPartBlobVisible;

        //Solutions related properties

        /// <summary>
        /// Number of part instances of existing solutions that is using this part type
        /// </summary>
        public Int32 NumberUsedInSolutions
        {
            get
            {
                return m_numberUsedInSolutions;
            }
            set
            {
                if (value != m_numberUsedInSolutions)
                {
                    m_numberUsedInSolutions = value;
                    OnPropertyChanged("NumberUsedInSolutions");
                }
            }
        }
        private Int32 m_numberUsedInSolutions;

        /// <summary>
        /// Total Number of part instances of current solution and all existing solutions that is using this part type
        /// </summary>
        public Int32 NumberUsedInTotalSolutions
        {
            get
            {
                return m_numberUsedInTotalSolutions;
            }
            set
            {
                // Unlike the other properties, no PropertyChanged is raised here, so bound
                // controls do not see later changes.
                if (value != m_numberUsedInTotalSolutions)
                {
                    m_numberUsedInTotalSolutions = value;
                }
            }
        }
        private Int32 m_numberUsedInTotalSolutions;

        public Boolean IsPartTicked // this is used for creating schedules to indicate if the user has ticked this part.
        {
            get;
            set;
        }

        /// <summary>
        /// With a null part type every member keeps its default: TypeId 0, Description null,
        /// EnableCheckBox false, and both Visibility properties Visible.
        /// </summary>
        public FabricationPartTypeInfo(FabricationPartType partType)
        {
            if (partType != null)
            {
                fabPartType = partType;
                // The element id is held as its integer value.
                TypeId = partType.Id.IntegerValue;
                Description = partType.FamilyName;
                IsPartTicked = false;

                NumberUsedInSolutions = 1; //1 parts
                NumberUsedInTotalSolutions = 1;//1 parts
                // The backing fields are set directly, so no change notification is raised for
                // these two.
                m_enableCheckBox = true;
                m_visibleCheckBox = Visibility.Visible;
                // Hidden keeps the blob's layout space, unlike Collapsed.
                IsPartBlobVisible = Visibility.Hidden;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
