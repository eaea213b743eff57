-- Tables of database OrderManage that common.DBMysqlSvc reads and writes (only the columns its SQL names).
CREATE TABLE IF NOT EXISTS giftorder (
  gid int NOT NULL PRIMARY KEY,
  odatatime bigint,
  giftsts int,
  nickname varchar(255),
  qqnum varchar(30),
  uname varchar(255),
  giftname varchar(255),
  giftaddr varchar(255),
  buyaccount varchar(255),
  giftorder varchar(255),
  giftrmk varchar(255)
);
CREATE TABLE IF NOT EXISTS qqgroupinvite (
  qqgroup varchar(30),
  inviteqq varchar(30),
  qq varchar(30)
);
CREATE TABLE IF NOT EXISTS qqgroup (
  qqgroup varchar(30),
  owner varchar(30)
);
CREATE TABLE IF NOT EXISTS iprecord (
  pcno int,
  dt bigint,
  ip varchar(64)
);
CREATE TABLE IF NOT EXISTS idcheck (
  cid varchar(255)
);
CREATE TABLE IF NOT EXISTS itempromot (
  oid int NOT NULL PRIMARY KEY,
  shopqq varchar(30),
  empname varchar(255),
  itemid varchar(30),
  itemurl varchar(1024),
  itemtitle varchar(255),
  amount double,
  remark varchar(255),
  sts int,
  adddate datetime NOT NULL,
  prodate datetime NOT NULL,
  cmpdate datetime NOT NULL,
  uid varchar(30)
);
CREATE TABLE IF NOT EXISTS product (
  pid int NOT NULL PRIMARY KEY,
  ProductId varchar(30)
);
