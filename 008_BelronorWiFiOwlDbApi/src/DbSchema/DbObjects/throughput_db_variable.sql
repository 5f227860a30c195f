-- Octets each listed interface ("1;2;" or "1") passed in [@dt1, @dt2] by its in and out counters, which PreSave keeps
-- growing: the increase between consecutive samples at most @maxGap seconds apart. rawRel is the share of the period
-- those steps of the in counter cover, reliability the same share leaving out the time after @nowStart; dt1 and dt2
-- are the first and last sample times used.
CREATE PROCEDURE [sp_drwifi_throughput_db_variable] @ids nvarchar(4000), @inAttributeId int, @outAttributeId int,
	@dt1 datetime, @dt2 datetime, @maxGap int, @interval int, @nowStart datetime, @nowEnd datetime AS
	DECLARE @id int, @pos int, @to datetime, @length int
	CREATE TABLE #ids ([id] int)
	CREATE TABLE #steps ([id] int, [attributeId] int, [octets] bigint, [t1] datetime, [t2] datetime)
	SET @ids = @ids + ';'
	WHILE CHARINDEX(';', @ids) > 0
	BEGIN
		SET @pos = CHARINDEX(';', @ids)
		IF @pos > 1
		BEGIN
			SET @id = CAST(SUBSTRING(@ids, 1, @pos - 1) AS int)
			INSERT INTO #ids ([id]) VALUES (@id)
			INSERT INTO #steps ([id], [attributeId], [octets], [t1], [t2])
				SELECT @id, s.[attributeId], n.[value] - s.[value], s.[timestamp], n.[timestamp]
				FROM [drwifi_bigint] s, [drwifi_bigint] n
				WHERE s.[instanceId] = @id AND s.[attributeId] IN (@inAttributeId, @outAttributeId)
					AND s.[value] IS NOT NULL AND s.[timestamp] >= @dt1
					AND n.[instanceId] = @id AND n.[attributeId] = s.[attributeId] AND n.[timestamp] <= @dt2
					AND n.[timestamp] = (SELECT MIN(x.[timestamp]) FROM [drwifi_bigint] x WHERE x.[instanceId] = @id
						AND x.[attributeId] = s.[attributeId] AND x.[value] IS NOT NULL AND x.[timestamp] > s.[timestamp])
					AND DATEDIFF(second, s.[timestamp], n.[timestamp]) <= @maxGap
		END
		SET @ids = SUBSTRING(@ids, @pos + 1, 4000)
	END
	SET @to = CASE WHEN @nowStart < @dt2 THEN @nowStart ELSE @dt2 END
	SET @length = DATEDIFF(second, @dt1, @to)
	SELECT i.[id],
			ISNULL(SUM(CASE WHEN s.[attributeId] = @inAttributeId THEN s.[octets] END), 0) AS [inOctets],
			ISNULL(SUM(CASE WHEN s.[attributeId] = @outAttributeId THEN s.[octets] END), 0) AS [outOctets],
			CASE WHEN @length <= 0 THEN 1.0 ELSE ISNULL(SUM(CASE WHEN s.[attributeId] = @inAttributeId AND s.[t2] <= @to
				THEN DATEDIFF(second, s.[t1], s.[t2]) END), 0) / CAST(@length AS float) END AS [reliability],
			CASE WHEN @dt2 <= @dt1 THEN 1.0 ELSE ISNULL(SUM(CASE WHEN s.[attributeId] = @inAttributeId
				THEN DATEDIFF(second, s.[t1], s.[t2]) END), 0) / CAST(DATEDIFF(second, @dt1, @dt2) AS float) END AS [rawRel],
			MIN(s.[t1]) AS [dt1], MAX(s.[t2]) AS [dt2]
		FROM #ids i LEFT JOIN #steps s ON s.[id] = i.[id]
		GROUP BY i.[id]
	DROP TABLE #ids
	DROP TABLE #steps
