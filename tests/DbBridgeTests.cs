using System;
using System.Collections;
using System.IO;
using common;
using Xunit;
using 鹊桥采集;

namespace tests
{
    public class DbBridgeTests
    {
        static string cwd = Directory.GetCurrentDirectory();

        static AliBridgeItem Item(string eventId, string itemId)
        {
            // The title holds a quote and a tab, which the two stores handle differently.
            return new AliBridgeItem { eventId = eventId, itemId = itemId, itemTitle = "it's\ta title", commissionRate = 20.5, actCmsRate = 30, startTime = 20240101 };
        }

        [Fact]
        public void SqliteStoreKeepsBridgeItemsAndInfos()
        {
            DBSqlLiteSvcAliBrdg db = new DBSqlLiteSvcAliBrdg();
            try
            {
                string e;
                Assert.True(db.insertBridgeItem(Item("ev1", "it1"), out e), e);
                Assert.False(db.insertBridgeItem(Item("ev1", "it1"), out e));
                // Duplicates are rejected per (eventId, itemId), and e carries SQLite's message.
                Assert.Contains("UNIQUE constraint failed: bridgeitem.eventId, bridgeitem.itemId", e);
                AliBridgeInfo info = new AliBridgeInfo { eventId = "ev1", startTime = 20240101, endTime = 20240110, avgCommission = 12.5 };
                Assert.True(db.insertBridgeInfo(info, out e), e);
                Assert.False(db.insertBridgeInfo(info, out e));
                Assert.Contains("UNIQUE constraint failed: bridgeinfo.eventId", e);

                // The SQLite store removes both the quote and the tab. The second argument is
                // appended to the query, so it starts with "and".
                Assert.Equal("itsa title", ((AliBridgeItem)db.selectBridgeItemsByItemTitle("a title", "and eventId='ev1'", out e)[0]).itemTitle);
                Assert.Equal(20.5, ((AliBridgeItem)db.selectBridgeItemsByEventId("ev1", "", out e)[0]).commissionRate);
                Assert.Single(db.selectBridgeItemsByItemId("it1", "and startTime<=20240101 order by actCmsRate desc", out e));
                // The argument is a quoted, SQL-ready list of event ids.
                Assert.True(db.updateBridgeItemExcellence("'ev1'", out e), e);
                Assert.Single(db.selectBridgeItemIds("select distinct itemId from bridgeitem where excellence=1 and eventId='ev1'", out e));
                // Only ids that have a bridgeinfo row come back, so ev2 is dropped.
                Assert.Equal(new ArrayList { "ev1" }, db.selectEventIdFromBridgeInfo("ev1,ev2", out e));
                Assert.Equal(20240110, ((AliBridgeInfo)db.selectBridgeInfoByEventId("ev1", out e)[0]).endTime);
                Assert.True(db.insertBridgeItem(Item("ev2", "it2"), out e) && db.insertBridgeInfo(new AliBridgeInfo { eventId = "ev2" }, out e), e);
                // A null mall or endTime must leave the selects below returning an empty list.
                Assert.True(db.updateBySql("update bridgeitem set mall=null where eventId='ev2'", out e) && db.updateBySql("update bridgeinfo set endTime=null where eventId='ev2'", out e), e);
                Assert.Empty(db.selectBridgeItemsByEventId("ev2", "", out e));
                Assert.Empty(db.selectBridgeInfoByEventId("ev2", out e));

                Assert.True(db.updateBySql("delete from bridgeitem where eventId in ('ev1')", out e), e);
                db.Compact();
                Assert.Empty(db.selectBridgeItemsByEventIdItemId("ev1", "it1", out e));
                Assert.Single(db.selectBridgeInfos("select * from bridgeinfo where endTime<20240111 and eventId='ev1'", out e));
            }
            finally
            {
                db.conn.Close();
                File.Delete("config/alibridge.db");
            }
        }

        [Fact]
        public void OldAccessStoreTellsWhatIsLeftToMove()
        {
            Type t = typeof(DBSqlLiteSvcAliBrdg).Assembly.GetType("鹊桥采集.DBAccessSvcAliBrdg");
            object old = Activator.CreateInstance(t);
            // Out parameters fill the trailing null slot of the argument array, so isMoved gets
            // new object[1].
            Func<string, object[], object> call = (m, a) => t.GetMethod(m).Invoke(old, a);
            try
            {
                // An empty store counts as moved.
                Assert.True((bool)call("isMoved", new object[1]));
                Assert.True((bool)call("insertBridgeItem", new object[] { Item("ev1", "it1"), null }));
                Assert.True((bool)call("insertBridgeInfo", new object[] { new AliBridgeInfo { eventId = "ev1", endTime = 20240110 }, null }));
                // Rows without movflg set count as not moved.
                Assert.False((bool)call("isMoved", new object[1]));
                Assert.Equal(new ArrayList { "ev1" }, call("selectEventId", new object[0]));
                AliBridgeItem item = (AliBridgeItem)((ArrayList)call("selectBridgeItemsByEventId", new object[] { "ev1", "", null }))[0];
                // The Access store removes the quote but keeps the tab.
                Assert.Equal("its\ta title", item.itemTitle);
                Assert.Equal(20240110, ((AliBridgeInfo)((ArrayList)call("selectBridgeInfoByEventId", new object[] { "ev1", null }))[0]).endTime);

                call("updateBySql", new object[] { "update bridgeitem set movflg=1 where eventId='ev1'", null });
                call("updateBySql", new object[] { "update bridgeinfo set movflg=1 where eventId='ev1'", null });
                call("Compact", new object[0]);
                // Once every row has movflg=1, the store counts as moved again, and selectEventId
                // has nothing left to list.
                Assert.True((bool)call("isMoved", new object[1]));
                Assert.Empty((ArrayList)call("selectEventId", new object[0]));
            }
            finally
            {
                File.Delete("config/鹊桥数据.mdb");
            }
        }

        [Fact]
        public void OldAccessStoreWithoutMoveFlagsGetsThem()
        {
            Directory.CreateDirectory("olddb");
            // This schema has no movflg columns, and its one row predates them.
            File.WriteAllText("olddb/old.sql", "CREATE TABLE bridgeitem (eventId varchar(50)); CREATE TABLE bridgeinfo (eventId varchar(50)); INSERT INTO bridgeitem VALUES ('ev1')");
            try
            {
                Type t = typeof(DBSqlLiteSvcAliBrdg).Assembly.GetType("鹊桥采集.DBAccessSvcAliBrdg");
                object old = Activator.CreateInstance(t, cwd + "\\olddb\\old.mdb");
                Assert.False((bool)t.GetMethod("isMoved").Invoke(old, new object[1]));
                // The second call still returns false: a row from before the flag existed stays
                // not moved.
                Assert.False((bool)t.GetMethod("isMoved").Invoke(old, new object[1]));
                Assert.Equal(new ArrayList { "ev1" }, t.GetMethod("selectEventId").Invoke(old, new object[0]));
            }
            finally
            {
                Directory.Delete("olddb", true);
            }
        }

        [Fact]
        public void ItemUrlStoreFindsDeletesAndCompacts()
        {
            DBAccessSvcItemUrl db = new DBAccessSvcItemUrl();
            try
            {
                string e;
                // Rows are written through updateBySql because the store has no insert method of
                // its own.
                Assert.True(db.updateBySql("insert into bridgeitemurl (eventId, itemId, picUrl) values ('ev1', 'it1', 'http://p/1.jpg')", out e), e);
                AliBridgeItemUrl url = (AliBridgeItemUrl)db.selectBridgeItemUrlsByEventIdItemId("ev1", "it1", out e)[0];
                Assert.Equal("http://p/1.jpg", url.picUrl);
                Assert.Empty(db.selectBridgeItemUrlsByEventIdItemId("ev1", "it2", out e));
                db.Compact();
                Assert.Single(db.selectBridgeItemUrlsByEventIdItemId("ev1", "it1", out e));
                Assert.True(db.updateBySql("delete from bridgeitemurl where eventId in ('ev1')", out e), e);
                Assert.Empty(db.selectBridgeItemUrlsByEventIdItemId("ev1", "it1", out e));
                // A failed statement returns false.
                Assert.False(db.updateBySql("delete from nosuchtable", out e));
            }
            finally
            {
                File.Delete("config/bridgeitemurl.mdb");
            }
        }
    }
}
