-- Refund store (DBAccessSvcRefundBak on an .mdb of this name, DBMysqlSvcRefundBak on MySQL).
CREATE TABLE refund (ID int NOT NULL AUTO_INCREMENT, qq varchar(30), refundamount float, refunddatetime varchar(30), remark varchar(255), updflg int, PRIMARY KEY (ID));
