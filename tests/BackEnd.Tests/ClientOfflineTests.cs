/*
 * Checks client helpers that need no server: encryption, compression and hashing in Utils,
 * conversions between DataTables, typed lists, dynamic rows and query strings, the scope rules in
 * QueryInfo, and how EndpointResponse parses a JSON envelope. Each fact builds its own inputs and
 * asserts round trips or exact outputs, so no shared state or call order links the tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Peltebex.XporterOnDemand.Client;
using Peltebex.XporterOnDemand.Client.Models;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The client's jobs and rules that need no server.
    /// </summary>
    public class ClientOfflineTests
    {
        /// <summary>
        /// Plain model for the conversion tests; Optional is nullable, so an unset value becomes
        /// DBNull in a table column typed int.
        /// </summary>
        public class Row
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public int? Optional { get; set; }
        }

        [Fact]
        public void C16_EncryptsCompressesAndHashes()
        {
            // Optional is left null here, and the JSON expected two lines below has only Name and
            // Count, so null properties are left out when the object is serialized.
            var model = new Row { Name = "Ann", Count = 3 };
            Assert.Equal(3, Utils.DecryptObject<Row>("pw", Utils.EncryptObject("pw", model)).Count);
            // Bytes from EncryptObjectToBytes decrypt as a string holding the object's JSON, which
            // shows the object is serialized before it is encrypted.
            Assert.Equal("{\"Name\":\"Ann\",\"Count\":3}", Utils.DecryptObject<string>("pw", Utils.EncryptObjectToBytes("pw", model)));
            Assert.Equal("secret text", Utils.Decrypt("pw", Utils.Encrypt("pw", "secret text")));
            // Two encryptions of the same text differ, so each call adds fresh randomness;
            // equality has to be checked after Decrypt, never on ciphertext.
            Assert.NotEqual(Utils.Encrypt("pw", "same"), Utils.Encrypt("pw", "same"));
            // A wrong password raises a CryptographicException instead of returning garbled text.
            Assert.ThrowsAny<CryptographicException>(() => Utils.Decrypt("other", Utils.Encrypt("pw", "secret text")));
            // The cast selects the string overload; a null ciphertext gives null rather than an
            // exception.
            Assert.Null(Utils.DecryptObject<Row>("pw", (string)null));

            Assert.Equal("text", Utils.Decompress(Utils.Compress("text")));
            Assert.Equal(new byte[] { 1, 2 }, Utils.DecompressBytes(Utils.CompressBytes(new byte[] { 1, 2 })));
            // An empty byte array decompresses to null, not to an empty string.
            Assert.Null(Utils.Decompress(new byte[0]));

            // MD5 returns lowercase hex, and the string overload matches the byte overload applied
            // to the UTF-8 encoding of the same text.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.MD5("abc"));
            Assert.Equal(Utils.MD5("abc"), Utils.MD5(Encoding.UTF8.GetBytes("abc")));
            // Hash takes a key and returns Base64 text; its string and byte overloads agree on
            // UTF-8 input.
            Assert.Equal("97yD9DBThCSxMpjmqm+xQ+9NWaFJRhdZl0edvC0aPNg=", Utils.Hash("key", "The quick brown fox jumps over the lazy dog"));
            Assert.Equal(Utils.Hash("key", "abc"), Utils.Hash("key", Encoding.UTF8.GetBytes("abc")));
            string hash = Utils.GenerateHash("{}", "2026-01-05T09:00:00", "secret");
            // GenerateHash yields 64 uppercase hex characters, and changing the timestamp by one
            // second or changing the secret alters it, so all three arguments feed the result.
            Assert.Matches("^[0-9A-F]{64}$", hash);
            Assert.NotEqual(hash, Utils.GenerateHash("{}", "2026-01-05T09:00:01", "secret"));
            Assert.NotEqual(hash, Utils.GenerateHash("{}", "2026-01-05T09:00:00", "other"));
        }

        [Fact]
        public void C17_ConvertsBetweenTablesAndObjects()
        {
            // ToDataTable names the table and adds one column per property; for int? the column is
            // typed int and a null value is stored as DBNull.
            var table = new List<Row> { new Row { Name = "Ann", Count = 3 }, new Row { Name = "Bo", Count = 4, Optional = 1 } }.ToDataTable("Rows");
            Assert.Equal(typeof(int), table.Columns["Optional"].DataType);
            Assert.Equal(DBNull.Value, table.Rows[0]["Optional"]);
            // ToList and DataTableToList read rows back into Row by column name, and Optional
            // comes back as 1 where it was set.
            Assert.Equal(new[] { "Ann", "Bo" }, table.ToList<Row>().Select(r => r.Name));
            Assert.Equal(new[] { 3, 4 }, Utils.DataTableToList<Row>(table).Select(r => r.Count));
            Assert.Equal(1, Utils.DataTableToList<Row>(table)[1].Optional);

            // FirstRow returns a dynamic view bound to the row, so setting Count writes through to
            // the table cell; Clone copies only the schema, and a table with no rows gives null.
            dynamic first = table.FirstRow();
            Assert.Equal("Ann", first.Name);
            first.Count = 5;
            Assert.Equal(5, table.Rows[0]["Count"]);
            Assert.Equal("Bo", ((dynamic)Utils.DataTableToDynamicList(table)[1]).Name);
            Assert.Null(table.Clone().FirstRow());

            // Excluded names match case-insensitively, so "count" removes Count, and the remaining
            // keys keep column order.
            var dict = table.Rows[0].ToDictonary(new List<string> { "count" });
            Assert.Equal(new[] { "Name", "Optional" }, dict.Keys);
            // The row's MD5 skips excluded columns, so setting Count to 99 leaves that hash
            // unchanged, while rows holding different values hash differently.
            string withoutCount = table.Rows[0].MD5(new List<string> { "Count" });
            table.Rows[0]["Count"] = 99;
            Assert.Equal(withoutCount, table.Rows[0].MD5(new List<string> { "Count" }));
            Assert.NotEqual(table.Rows[0].MD5(), table.Rows[1].MD5());
            Assert.Contains("\"Name\":\"Ann\"", table.Rows[0].ToJson());

            var ds = new DataSet();
            ds.Tables.Add(table);
            // ToEndpointResponse wraps the same DataSet instance rather than a copy.
            Assert.Same(ds, ds.ToEndpointResponse().DataSet);

            // Property order is kept and the null property c is dropped; a NameValueCollection
            // passed in is returned as the same instance.
            var nvc = Utils.Dynamic2NameValueCollection(new { b = "x y", a = 1, c = (string)null });
            Assert.Equal(new[] { "b", "a" }, nvc.AllKeys);
            Assert.Same(nvc, Utils.Dynamic2NameValueCollection(nvc));
            // BuildUrl sorts parameters by key and encodes the space as %20; a URL that already
            // has a query keeps its own parameters first and appends the new ones with &, and a
            // null collection leaves the URL as it was.
            Assert.Equal("http://h/p?a=1&b=x%20y", Utils.BuildUrl("http://h/p", nvc));
            Assert.Equal("http://h/p?q=1&a=1&b=x%20y", Utils.BuildUrl("http://h/p?q=1", nvc));
            Assert.Equal("http://h/p", Utils.BuildUrl("http://h/p", null));
        }

        [Fact]
        public void CanRunQuery_NeedsEveryScopeOfOneAlternative()
        {
            // A scope string lists alternatives split by commas, each a set of scopes joined by &;
            // the caller must hold every scope of at least one alternative. With a and b held, a&b
            // passes; holding only c passes through the second alternative; holding only a fails.
            var held = new[] { "a", "b" };
            Assert.True(QueryInfo.CanRunQuery(held, "a&b,c"));
            Assert.True(QueryInfo.CanRunQuery(new[] { "c" }, "a&b,c"));
            Assert.False(QueryInfo.CanRunQuery(new[] { "a" }, "a&b,c"));
            // Blank parts inside an alternative are ignored, so "a& " needs only a, but an
            // alternative made only of blanks is not satisfied, so " & ,,x" fails for a and b.
            Assert.True(QueryInfo.CanRunQuery(new[] { "a" }, "a& "));
            Assert.False(QueryInfo.CanRunQuery(held, " & ,,x"));
            // A required * alternative lets any caller run, and a held * satisfies a non-empty
            // requirement; an empty requirement string or a null held list fails.
            Assert.True(QueryInfo.CanRunQuery(new string[0], "x,*"));
            Assert.True(QueryInfo.CanRunQuery(new[] { "*" }, "x"));
            Assert.False(QueryInfo.CanRunQuery(new[] { "*" }, ""));
            Assert.False(QueryInfo.CanRunQuery(null, "a"));
            // The instance method checks the query's own Scope against the held list.
            Assert.True(new QueryInfo { Scope = "b" }.CanRunQuery(held));
            // ScopesUsedList trims entries and drops duplicates and the wildcard, giving a and b
            // here and nothing for a lone *.
            Assert.Equal(new[] { "a", "b" }, QueryInfo.ScopesUsedList("a&b, b ,*"));
            Assert.Empty(QueryInfo.ScopesUsedList("*"));
        }

        [Fact]
        public void EndpointResponse_ReadsTheEnvelopeAndTheSpecialTables()
        {
            // An error envelope fills ExceptionMessage and leaves DataSet null.
            var refused = new EndpointResponse("{\"Message\":\"Error\",\"ExceptionMessage\":\"no such query\"}");
            Assert.Equal("no such query", refused.ExceptionMessage);
            Assert.Null(refused.DataSet);

            // Tables named with double underscores are removed from DataSet by default; a
            // __messages__ row starting "Error" becomes ExceptionMessage, while a "Warning" row
            // does not.
            var onlyMessages = new EndpointResponse("{\"__messages__\":[{\"m\":\"Warning: slow\"},{\"m\":\"Error: failed\"}]}");
            Assert.Empty(onlyMessages.DataSet.Tables.Cast<DataTable>());
            Assert.Equal("Error: failed", onlyMessages.ExceptionMessage);

            // The flag is set before JsonString is assigned, and __messages__ and __pagination__
            // stay as tables, three in all; a message in lower-case "error" sets neither error
            // property, and Pagination is still read, giving PageCount 4.
            var kept = new EndpointResponse { DoNotRemoveSpecialTablesFromDataset = true };
            kept.JsonString = "{\"Rows\":[{\"x\":1}],\"__messages__\":[{\"m\":\"error lower case\"}],\"__pagination__\":[{\"PageSize\":2,\"PageNumber\":1,\"PageCount\":4,\"RowCount\":7}]}";
            Assert.Equal(3, kept.DataSet.Tables.Count);
            Assert.Null(kept.ErrorMessage);
            Assert.Null(kept.ExceptionMessage);
            Assert.Equal(4, kept.Pagination.PageCount);

            // TrackingId is filled only when the trackingid table has a single row; two rows leave
            // it null.
            var twoIds = new EndpointResponse("{\"trackingid\":[{\"trackingid\":\"a\"},{\"trackingid\":\"b\"}]}");
            Assert.Null(twoIds.TrackingId);

            // A top-level JSON array is accepted and exposed through Data, one entry per element.
            Assert.Equal(1, new EndpointResponse("[{\"x\":1}]").Data.Count);

            // Text that does not parse as JSON is kept in ResponseString, while JsonString and
            // DataSet stay null.
            var text = new EndpointResponse(" {not json");
            Assert.Null(text.JsonString);
            Assert.Equal(" {not json", text.ResponseString);
            Assert.Null(text.DataSet);
        }
    }
}
