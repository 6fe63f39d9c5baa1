CREATE TABLE OtomatikFatura (Id int IDENTITY(1,1) PRIMARY KEY, IslemNo decimal(18,0), Statu int DEFAULT 0);
CREATE TABLE tblEntegrasyonLog (IslemNo decimal(18,0), EntegrasyonNo nvarchar(50), EntegrasyonTip nvarchar(50), DurumAciklama nvarchar(50), DurumTarihi datetime);
CREATE TABLE tblIslem (IslemNo decimal(18,0) PRIMARY KEY, VergiNo nvarchar(11), Tutar decimal(18,2));
