/*
 * Names the parameter key that is spliced in as a table name.
 */
namespace Solterix.SF.Dal
{
    public static class Constants
    {
        public static string TableLiteral = "Table";
    }
}
