-- The WenKu schema for SQL Server: the table and the stored procedures that DAOBaseClass calls.
-- The condition and order texts are built by GetWhereListByCondition and GetOrderBys.

CREATE TABLE WenKu (
    WID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    WName ntext NULL,
    WUploadPath ntext NULL,
    WSavePath ntext NULL
)
GO

CREATE PROCEDURE proc_WenKu_Insert
    @WName ntext,
    @WUploadPath ntext,
    @WSavePath ntext,
    @WID int = NULL OUTPUT
AS
    INSERT INTO WenKu (WName, WUploadPath, WSavePath) VALUES (@WName, @WUploadPath, @WSavePath)
    SET @WID = SCOPE_IDENTITY()
GO

CREATE PROCEDURE proc_WenKu_Update
    @WID int,
    @WName ntext,
    @WUploadPath ntext,
    @WSavePath ntext
AS
    UPDATE WenKu SET WName = @WName, WUploadPath = @WUploadPath, WSavePath = @WSavePath WHERE WID = @WID
GO

CREATE PROCEDURE proc_WenKu_Delete
    @deleteConditions varchar(max)
AS
    EXEC ('DELETE FROM WenKu WHERE ' + @deleteConditions)
GO

CREATE PROCEDURE proc_WenKu_Select
    @searchCondotions varchar(max),
    @topNum int,
    @orderBys varchar(200)
AS
    DECLARE @sql varchar(max)
    SET @sql = 'SELECT TOP ' + CAST(@topNum AS varchar(10)) + ' * FROM WenKu WHERE ' + @searchCondotions
    IF @orderBys <> '' SET @sql = @sql + ' ORDER BY ' + @orderBys
    EXEC (@sql)
GO

CREATE PROCEDURE proc_WenKu_GetRecordByPage
    @pageSize int,
    @pageIndex int,
    @pageCount int OUTPUT,
    @recordCount int OUTPUT,
    @searchCondotions varchar(max) = '1>0',
    @orderBys varchar(200) = ''
AS
    SET NOCOUNT ON
    DECLARE @sql nvarchar(max)
    SET @sql = N'SELECT @count = COUNT(*) FROM WenKu WHERE ' + @searchCondotions
    EXEC sp_executesql @sql, N'@count int OUTPUT', @count = @recordCount OUTPUT
    SET @pageCount = CEILING(@recordCount * 1.0 / @pageSize)
    IF @orderBys = '' SET @orderBys = 'WID'
    EXEC ('SELECT * FROM WenKu WHERE ' + @searchCondotions + ' ORDER BY ' + @orderBys
        + ' OFFSET ' + CAST((@pageIndex - 1) * @pageSize AS varchar(10)) + ' ROWS FETCH NEXT '
        + CAST(@pageSize AS varchar(10)) + ' ROWS ONLY')
GO
