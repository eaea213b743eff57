-- Link and picture of each bridge item, config\bridgeitemurl.mdb (DBAccessSvcItemUrl).
CREATE TABLE bridgeitemurl (eventId varchar(50), itemId varchar(50), picUrl varchar(255));
