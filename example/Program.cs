/*
 * Runs the same create, insert and query steps against SqlServerDb and then MsAccessDb, each on
 * its own new temporary file, and prints what comes back. Show gets the back end's marker list
 * because the two differ: SQL Server text names each value as @Id, while Access text uses "?"
 * filled by position. Every call passes Table so that the #Table placeholder in the text names the
 * Orders table.
 */
using Solterix.SF.Dal;
using System;
using System.IO;

namespace Solterix.SF.Dal.Example
{
    public class Customer
    {
        public string Name { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public decimal Total { get; set; }
        public Customer Customer { get; set; }
    }

    /// <summary>
    /// Writes two orders through each back end and reads them back; SQLite files in the temp folder
    /// stand in for the servers.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Show("SqlServerDb", new SqlServerDb("Data Source=" + Path.GetTempFileName()), "(@Id, @Name, @Total)");
            Show("MsAccessDb", new MsAccessDb("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + Path.GetTempFileName()), "(?, ?, ?)");
        }

        private static void Show(string name, IDb db, string markers)
        {
            db.Run("CREATE TABLE #Table (Id INTEGER, Name TEXT, Total REAL)", new { Table = "Orders" });
            db.Run("INSERT INTO #Table (Id, Name, Total) VALUES " + markers, new { Table = "Orders", Id = 1, Name = "Ann", Total = 12.5 });
            db.Run("INSERT INTO #Table (Id, Name, Total) VALUES " + markers, new { Table = "Orders", Id = 2, Name = "Bob", Total = 40 });

            // The [Customer.Name] alias makes the row mapper create a Customer and set its Name.
            // REAL 12.5 is converted to the decimal Total.
            foreach (var order in db.Select<Order>("SELECT Id, Name AS [Customer.Name], Total FROM #Table ORDER BY Id", new { Table = "Orders" }))
            {
                Console.WriteLine($"{name}: order {order.Id} for {order.Customer.Name}, total {order.Total}");
            }

            // Total is ordered on but not selected, so largest.Total keeps its default. Here 40
            // beats 12.5, so this prints order 2 for Bob.
            var largest = db.SelectOne<Order>("SELECT Id, Name AS [Customer.Name] FROM #Table ORDER BY Total DESC", new { Table = "Orders" });
            Console.WriteLine($"{name}: largest is order {largest.Id} for {largest.Customer.Name}");
        }
    }
}
