-- SQLite bridge store config\alibridge.db (DBSqlLiteSvcAliBrdg), run when the file is new.
CREATE TABLE bridgeitem (eventId TEXT, itemId TEXT, itemTitle TEXT, commissionRate REAL, isSoldOut INTEGER, discountPrice REAL, auctionPrice TEXT, soldQuantity INTEGER, mall INTEGER, actCmsRate REAL, actEarn REAL, startTime INTEGER, excellence INTEGER DEFAULT 0, UNIQUE (eventId, itemId));
CREATE TABLE bridgeinfo (eventId TEXT UNIQUE, startTime INTEGER, endTime INTEGER, avgCommission REAL, shareRate REAL);
