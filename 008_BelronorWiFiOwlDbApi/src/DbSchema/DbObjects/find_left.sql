-- The earliest time in [@start, @end] from which at least @minSeries of the listed series ("instance;attribute;..."
-- pairs) have data periods covering at least @minReliability of the time up to @right, leaving out the time after
-- @nowStart. With @upTimeAttributeId other than 0 each listed instance's SysUpTime is a series too. NULL if none.
CREATE PROCEDURE [sp_drwifi_find_left] @pairs nvarchar(4000), @start datetime, @end datetime, @minSeries int,
	@minReliability float, @right datetime, @upTimeAttributeId int, @nowStart datetime, @nowEnd datetime AS
	DECLARE @pos int, @instanceId int, @to datetime, @t datetime, @left datetime, @n int
	CREATE TABLE #series ([instanceId] int, [attributeId] int)
	SET @pairs = @pairs + ';'
	WHILE CHARINDEX(';', @pairs) > 0
	BEGIN
		SET @pos = CHARINDEX(';', @pairs)
		SET @instanceId = CAST(SUBSTRING(@pairs, 1, @pos - 1) AS int)
		SET @pairs = SUBSTRING(@pairs, @pos + 1, 4000)
		SET @pos = CHARINDEX(';', @pairs)
		INSERT INTO #series ([instanceId], [attributeId]) VALUES (@instanceId, CAST(SUBSTRING(@pairs, 1, @pos - 1) AS int))
		IF @upTimeAttributeId <> 0
			INSERT INTO #series ([instanceId], [attributeId]) VALUES (@instanceId, @upTimeAttributeId)
		SET @pairs = SUBSTRING(@pairs, @pos + 1, 4000)
	END
	SET @to = CASE WHEN @nowStart < @right THEN @nowStart ELSE @right END
	DECLARE starts CURSOR LOCAL FOR
		SELECT DISTINCT CASE WHEN d.[from] > @start THEN d.[from] ELSE @start END AS [t]
		FROM [drwifi_dataperiod] d, #series s
		WHERE d.[instanceId] = s.[instanceId] AND d.[attributeId] = s.[attributeId] AND d.[from] < @end AND d.[to] > @start
		ORDER BY [t]
	OPEN starts
	FETCH NEXT FROM starts INTO @t
	WHILE @@FETCH_STATUS = 0 AND @left IS NULL
	BEGIN
		SELECT @n = COUNT(*) FROM #series s
			WHERE @t >= @to OR @minReliability * DATEDIFF(second, @t, @to) <= (SELECT ISNULL(SUM(DATEDIFF(second,
				CASE WHEN d.[from] > @t THEN d.[from] ELSE @t END, CASE WHEN d.[to] < @to THEN d.[to] ELSE @to END)), 0)
				FROM [drwifi_dataperiod] d WHERE d.[instanceId] = s.[instanceId] AND d.[attributeId] = s.[attributeId]
					AND d.[from] < @to AND d.[to] > @t)
		IF @n >= @minSeries
			SET @left = @t
		FETCH NEXT FROM starts INTO @t
	END
	CLOSE starts
	DEALLOCATE starts
	DROP TABLE #series
	SELECT @left AS [left]
