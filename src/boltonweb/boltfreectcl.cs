
namespace boltonweb
{
	/// <summary>
	/// boltfreect_ctl
	/// </summary>
	public partial class boltfreectcl: BLL.BllDisposable
	{
		public boltfreectcl()
		{}
	}
	
}
