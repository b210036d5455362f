using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>
    /// The SQL Server stand-in through System.Data.SqlClient and Dapper, as the programs use them,
    /// on a scratch catalog "StandIn".
    /// </summary>
    public class SqlServerStandInTests
    {
        public SqlServerStandInTests()
        {
            Env.Psql("public", @"drop schema if exists standin cascade; create schema standin; set search_path = standin, tsql;
                create table item (id int primary key, name varchar(30), qty smallint, amount numeric(9,2), big bigint,
                    flag tsql.bit, tiny tsql.tinyint, ratio float8, stamp timestamp(3), key uuid);
                insert into item values (1, 'one', 3, 1.25, 5000000000, 1, 200, 0.5, '2024-02-03 04:05:06.007', '0f8fad5b-d9cb-469f-a165-70867728950e');
                create function items_over(minimum numeric, name_like varchar) returns table (id int, name varchar)
                    language sql as 'select i.id, i.name from item i where i.amount > minimum and i.name like name_like order by i.id';");
        }

        static SqlConnection Open()
        {
            var cn = new SqlConnection(Env.Connect("StandIn"));
            cn.Open();
            return cn;
        }

        [Fact]
        public void ParameterisedInsertAndQueryAndTypedGetters()
        {
            using (var cn = Open())
            {
                int n = cn.Execute("insert into item (id, name, amount, flag) values (@id, @name, @amount, @flag)",
                    new { id = 2, name = "two", amount = 7.5m, flag = false });
                Assert.Equal(1, n);
                Assert.Equal(new[] { "two" }, cn.Query<string>("select name from item where amount > @p1", new { P1 = 5 }).ToArray());

                using (var cmd = new SqlCommand("select qty, id, big, tiny, flag, amount, ratio, name, stamp, key, count(*) over () from item where id = 1", cn))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal((short)3, r.GetInt16(0));
                    Assert.Equal(1, r.GetInt32(1));
                    Assert.Equal(5000000000L, r.GetInt64(2));
                    Assert.Equal((byte)200, r.GetByte(3));
                    Assert.True(r.GetBoolean(4));
                    Assert.Equal(1.25m, r.GetDecimal(5));
                    Assert.Equal(0.5, r.GetDouble(6));
                    Assert.Equal("one", r.GetString(7));
                    Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6, 7), r.GetDateTime(8));
                    Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), r.GetGuid(9));
                    Assert.Equal(1, r.GetInt32(10));
                }
            }
        }

        [Fact]
        public void StoredProcedureByNameWithNamedParameters()
        {
            using (var cn = Open())
            {
                cn.Execute("insert into item (id, name, amount) values (2, 'onerous', 9), (3, 'other', 9)");
                var rows = cn.Query("items_over", new { minimum = 1.0m, name_like = "one%" }, commandType: CommandType.StoredProcedure).ToList();
                Assert.Equal(new[] { 1, 2 }, rows.Select(r => (int)r.id).ToArray());
            }
        }

        [Fact]
        public void TransactionRolledBack()
        {
            using (var cn = Open())
            {
                using (var tx = cn.BeginTransaction(IsolationLevel.ReadCommitted, "t"))
                {
                    cn.Execute("delete from item", transaction: tx);
                    Assert.Equal(0, cn.ExecuteScalar<int>("select count(*) from item", transaction: tx));
                    tx.Rollback();
                }
                Assert.Equal(1, cn.ExecuteScalar<int>("select count(*) from item"));
            }
        }

        [Fact]
        public void MissingTableRaises208()
        {
            using (var cn = Open())
            {
                var ex = Assert.Throws<SqlException>(() => cn.Execute("select count(*) from no_such_table"));
                Assert.Equal(208, ex.Number);
            }
        }

        [Fact]
        public void CrossCatalogNamesAndDeclaredVariables()
        {
            using (var cn = new SqlConnection(Env.Connect("CydeRex")))
            {
                Assert.Equal("one", cn.ExecuteScalar<string>("select name from [StandIn]..item where id = 1"));
                Assert.Equal("one", cn.ExecuteScalar<string>("select name from StandIn.dbo.item with (nolock) where id = 1"));
                int count = cn.ExecuteScalar<int>(@"declare @minimum int = @p1
declare @today DATE = getdate()

;with big as (
    select id from [StandIn]..item where amount > @minimum and stamp < @today
)
select count(*) from big", new { p1 = 1 });
                Assert.Equal(1, count);
            }
        }
    }
}
