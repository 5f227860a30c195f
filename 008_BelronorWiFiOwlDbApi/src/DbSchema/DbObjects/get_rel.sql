-- Reliability of the data gathered for an attribute (or collectable member) of each listed instance ("1;2;3" or "1,2,3"):
-- the share of [@start, @end] its data periods cover. Time after @nowStart is left out, its data may still be on the way.
CREATE PROCEDURE [sp_drwifi_get_rel] @ids nvarchar(4000), @attributeId int, @start datetime, @end datetime,
	@nowStart datetime, @nowEnd datetime AS
	DECLARE @id int, @pos int, @to datetime, @length int
	CREATE TABLE #rel ([id] int, [reliability] float)
	SET @to = CASE WHEN @nowStart < @end THEN @nowStart ELSE @end END
	SET @length = DATEDIFF(second, @start, @to)
	SET @ids = REPLACE(@ids, ',', ';') + ';'
	WHILE CHARINDEX(';', @ids) > 0
	BEGIN
		SET @pos = CHARINDEX(';', @ids)
		IF @pos > 1
		BEGIN
			SET @id = CAST(SUBSTRING(@ids, 1, @pos - 1) AS int)
			INSERT INTO #rel ([id], [reliability])
				SELECT @id, CASE WHEN @length <= 0 THEN 1.0 ELSE ISNULL(SUM(DATEDIFF(second,
						CASE WHEN [from] > @start THEN [from] ELSE @start END,
						CASE WHEN [to] < @to THEN [to] ELSE @to END)), 0) / CAST(@length AS float) END
				FROM [drwifi_dataperiod]
				WHERE [instanceId] = @id AND [attributeId] = @attributeId AND [from] < @to AND [to] > @start
		END
		SET @ids = SUBSTRING(@ids, @pos + 1, 4000)
	END
	UPDATE #rel SET [reliability] = 1 WHERE [reliability] > 1
	SELECT [id], [reliability] FROM #rel
	DROP TABLE #rel
