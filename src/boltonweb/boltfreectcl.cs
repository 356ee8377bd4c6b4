
namespace boltonweb
{
	/// <summary>
	/// The export jobs: Boltonweb_Stockfile, dealermapping and Clientexportenabled, a file each.
	/// </summary>
	public partial class boltfreectcl: BLL.BllDisposable
	{
		/// <summary>
		/// Adds no setup of its own; only the BllDisposable base constructor runs.
		/// </summary>
		public boltfreectcl()
		{}
	}
	
}
