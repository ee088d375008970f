/*
 * Selects one of four favorite slots, the current culture, or the default.
 */
namespace MELVEBEX
{
	public enum FamilyFavoriteType
	{
        Favorite1,
		Favorite2,
        Favorite3,
        Favorite4,
        CurrentCulture,
		Default
	}
}
