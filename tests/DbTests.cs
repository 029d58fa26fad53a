/*
 * Checks both back ends over temporary SQLite files. The checks cover row mapping into objects,
 * nested "A.B" aliases, the first-row-or-null rule of SelectOne, value binding (named @ markers
 * for SQL Server, positional "?" markers for Access) and what #Table accepts. Most tests start
 * from Seeded, which creates Orders and inserts two rows with the back end's own markers.
 */
using Solterix.SF.Dal;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Solterix.SF.Dal.Tests
{
    public class Customer
    {
        public string Name { get; set; }
    }

    public class Order
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Customer Customer { get; set; }
    }

    public class Row
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so the mapper converts the column value to int before setting it.
        /// </summary>
        public int? Count { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// Has a non-null default so a test can show that a NULL column leaves it untouched.
        /// </summary>
        public string Note { get; set; } = "none";
    }

    /// <summary>
    /// Each test works on its own temporary SQLite file through the stand-ins in stubs/.
    /// </summary>
    public class DbTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh file.
        /// </summary>
        private readonly string file = Path.GetTempFileName();

        public void Dispose()
        {
            // Runs after each test so no temporary file is left behind.
            File.Delete(file);
        }

        private IDb SqlServer()
        {
            return new SqlServerDb("Data Source=" + file);
        }

        private IDb Access()
        {
            return new MsAccessDb("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + file);
        }

        /// <summary>
        /// SqlServerDb or MsAccessDb holding Orders (1, Ann) and (2, Bob), inserted with its own markers.
        /// </summary>
        private IDb Seeded(bool access)
        {
            var db = access ? Access() : SqlServer();
            // Access markers are filled in the order of the members of the anonymous object, so Id
            // must come before Name there.
            var markers = access ? "(?, ?)" : "(@Id, @Name)";
            db.Run("CREATE TABLE Orders (Id INTEGER, Name TEXT)");
            db.Run("INSERT INTO Orders (Id, Name) VALUES " + markers, new { Id = 1, Name = "Ann" });
            db.Run("INSERT INTO Orders (Id, Name) VALUES " + markers, new { Id = 2, Name = "Bob" });
            return db;
        }

        #region Both back ends
        /// <summary>
        /// On Access the "A.B" alias goes through as "A__B" and comes back as "A.B"; other dots stay.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SelectMapsEveryRowWithNestedAliases(bool access)
        {
            var db = Seeded(access);
            // With Id = 0 both rows pass the filter, and with Id = 9 below none do.
            var where = access ? " WHERE Id > ?" : " WHERE Id > @Id";

            // Orders.Id is a qualified column rather than an alias. It must still map to Id, which
            // shows that only the bracketed alias is treated as nested.
            var rows = db.Select<Order>("SELECT Orders.Id, Name AS [Customer.Name] FROM Orders" + where + " ORDER BY Id", new { Id = 0 });
            Assert.Equal(new[] { 1, 2 }, rows.Select(r => r.Id));
            Assert.Equal(new[] { "Ann", "Bob" }, rows.Select(r => r.Customer.Name));
            Assert.Empty(db.Select<Order>("SELECT Id FROM Orders" + where, new { Id = 9 }));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SelectOneTakesFirstRowOrNull(bool access)
        {
            var db = Seeded(access);

            // A literal filter with no parameter object. Only Id 1 is below 1.5, so the first row
            // holds Ann.
            Assert.Equal("Ann", db.SelectOne<Order>("SELECT Id, Name FROM Orders WHERE Id < 1.5 ORDER BY Orders.Id").Name);
            // No row has Id 9, so SelectOne returns null instead of throwing.
            Assert.Null(db.SelectOne<Order>("SELECT Id FROM Orders WHERE Id = " + (access ? "?" : "@Id"), new { Id = 9 }));
        }
        #endregion


        #region SQL Server
        [Fact]
        public void SqlServerRunBindsNamedValuesAndNull()
        {
            var db = Seeded(false);
            // A null member must be stored as SQL NULL, which reads back as a null Name.
            db.Run("INSERT INTO Orders (Id, Name) VALUES (@Id, @Name)", new { Id = 3, Name = (string)null });
            db.Run("UPDATE Orders SET Name = @Name WHERE Id = @Id", new { Name = "Cy", Id = 2 });
            db.Run("DELETE FROM Orders WHERE Id = @Id", new { Id = 1 });

            var rows = db.Select<Order>("SELECT Id, Name FROM Orders ORDER BY Id");
            Assert.Equal(new[] { 2, 3 }, rows.Select(r => r.Id));
            Assert.Equal(new[] { "Cy", null }, rows.Select(r => r.Name));
        }

        [Fact]
        public void SqlServerTableReachesOneTableBracketedOrDotted()
        {
            var db = SqlServer();
            // The placeholder is given a plain name here and a bracketed name on the next line,
            // and both must reach the same table.
            db.Run("CREATE TABLE #Table (Id INTEGER, Name TEXT)", new { Table = "Orders" });
            db.Run("INSERT INTO #Table (Id, Name) VALUES (@Id, @Name)", new { Table = "[Orders]", Id = 1, Name = "Ann" });

            // SQLite's schema "main" stands where SQL Server has "dbo": "main.Orders" gives "[main].[Orders]".
            Assert.Equal("Ann", db.SelectOne<Order>("SELECT Name FROM #Table", new { Table = "main.Orders" }).Name);
        }
        #endregion


        #region Access
        [Fact]
        public void MsAccessRunBindsMarkersInMemberOrderAndNull()
        {
            var db = Seeded(true);
            db.Run("INSERT INTO Orders (Id, Name) VALUES (?, ?)", new { Id = 3, Name = (string)null });
            // Name comes before Id in the object to match the order of the markers in the UPDATE.
            db.Run("UPDATE Orders SET Name = ? WHERE Id = ?", new { Name = "Cy", Id = 2 });

            var rows = db.Select<Order>("SELECT Id, Name FROM Orders ORDER BY Id");
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.Id));
            Assert.Equal(new[] { "Ann", "Cy", null }, rows.Select(r => r.Name));
        }

        [Fact]
        public void MsAccessTableTakesOneNameAndRefusesInnerBracket()
        {
            var db = Access();
            db.Run("CREATE TABLE #Table (Id INTEGER, Name TEXT)", new { Table = "Orders" });
            db.Run("INSERT INTO #Table (Id, Name) VALUES (?, ?)", new { Table = "[Orders]", Id = 1, Name = "Ann" });

            Assert.Equal("Ann", db.SelectOne<Order>("SELECT Name FROM #Table", new { Table = "Orders" }).Name);
            // A closing bracket inside the name cannot be quoted, so it is rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => db.Select<Order>("SELECT Name FROM #Table", new { Table = "Ord]ers" }));
        }
        #endregion


        #region Row mapping
        [Fact]
        public void RowsMapIgnoringCaseConvertingAndSkipping()
        {
            var db = SqlServer();
            // Lower-case column names check case-insensitive matching. The extra column has no
            // property on Row and must be skipped.
            db.Run("CREATE TABLE Rows (id INTEGER, count INTEGER, total REAL, note TEXT, extra TEXT)");
            db.Run("INSERT INTO Rows VALUES (@Id, @Count, @Total, @Note, @Extra)", new { Id = 7, Count = 3, Total = 2.5, Note = (string)null, Extra = "x" });

            var row = db.SelectOne<Row>("SELECT * FROM Rows");
            Assert.Equal(7, row.Id);
            Assert.Equal(3, row.Count);
            // The REAL 2.5 is converted to the decimal 2.5m.
            Assert.Equal(2.5m, row.Total);
            // note was inserted as NULL, so the default "none" stays.
            Assert.Equal("none", row.Note);
        }
        #endregion
    }
}
