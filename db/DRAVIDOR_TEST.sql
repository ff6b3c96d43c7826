-- Central schema (DRAVIDOR_TEST): each distributor's database and how to reach it.
CREATE TABLE DagiticiVSDatasource (
    d_ID uniqueidentifier NOT NULL PRIMARY KEY,
    Datasource nvarchar(100) NOT NULL,
    InitialCatalog nvarchar(100) NOT NULL,
    UserID nvarchar(100) NOT NULL,
    Password nvarchar(100) NOT NULL
)
GO
CREATE PROCEDURE Sp_DagiticiVSDatasource_Get @d_ID uniqueidentifier
AS
SELECT Datasource, InitialCatalog, UserID, Password FROM DagiticiVSDatasource WHERE d_ID = @d_ID
GO
