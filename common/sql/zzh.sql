-- Table of database zzh that common.DBMysqlSvc.updateProductUrl writes through getCon2.
CREATE TABLE IF NOT EXISTS product (
  pid int NOT NULL PRIMARY KEY,
  ClickUrl varchar(255),
  EliteUrl varchar(255)
);
