/*
 * Lazily created store that holds one instance of each swap-out view model, so every caller of
 * Instance gets the same three objects.
 */
namespace FabricationPartBrowser.ViewModels
{
    public class ViewModelStore
	{
		/// <summary>
		/// Set on the first read of Instance and kept from then on; the private constructor
		/// prevents other instances.
		/// </summary>
		private static ViewModelStore m_instance = null;

		public FabPartSwapOutServicesViewModel FabPartSwapOutServicesViewModel { get; } = new FabPartSwapOutServicesViewModel();
		public FabPartSwapOutSizesForChangeSizeViewModel FabPartSwapOutSizesForChangeSizeViewModel { get; } = new FabPartSwapOutSizesForChangeSizeViewModel();
		public FabPartSwapOutSizesForChangeServiceViewModel FabPartSwapOutSizesForChangeServiceViewModel { get; } = new FabPartSwapOutSizesForChangeServiceViewModel();

		private ViewModelStore(){}

		public static ViewModelStore Instance
		{
			get
				{	
					if( m_instance == null){
						m_instance = new ViewModelStore();}
				return m_instance;}
		}
	}
}
