/*
 * Combinable bit flags; each member is a distinct power of two.
 */
namespace RenveRel.Samples.ShellLink {
	[System.Flags]
	public enum SLGP_FLAGS {
		SLGP_SHORTPATH = 1,
		SLGP_UNCPRIORITY = 2,
		SLGP_RAWPATH = 4
   }
}
