/*
 * Lists external data source kinds, numbered from zero with None first.
 */
namespace MELVEBEX
{
	public enum ExternalDataType
	{
		None,
		Excel,
		Access,
		Text,
		Xml,
		ODBC
	}
}
