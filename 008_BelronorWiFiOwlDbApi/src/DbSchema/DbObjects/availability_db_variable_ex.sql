-- Availability of an access point in [@dt1, @dt2] by its Status samples (1 = up, 0 = down): the share of samples that
-- are up; reliability is the share of the period its data periods cover (time after @nowStart left out).
CREATE PROCEDURE [sp_drwifi_availability_db_variable_ex] @id int, @attributeId int, @dt1 datetime, @dt2 datetime,
	@nowStart datetime, @nowEnd datetime AS
	DECLARE @to datetime, @length int, @covered int
	SET @to = CASE WHEN @nowStart < @dt2 THEN @nowStart ELSE @dt2 END
	SET @length = DATEDIFF(second, @dt1, @to)
	SELECT @covered = ISNULL(SUM(DATEDIFF(second, CASE WHEN [from] > @dt1 THEN [from] ELSE @dt1 END,
			CASE WHEN [to] < @to THEN [to] ELSE @to END)), 0)
		FROM [drwifi_dataperiod]
		WHERE [instanceId] = @id AND [attributeId] = @attributeId AND [from] < @to AND [to] > @dt1
	SELECT AVG(CAST([value] AS float)) AS [avalability],
			CASE WHEN @length <= 0 THEN 1.0 ELSE @covered / CAST(@length AS float) END AS [reliability]
		FROM [drwifi_boolean]
		WHERE [instanceId] = @id AND [attributeId] = @attributeId AND [value] IS NOT NULL
			AND [timestamp] BETWEEN @dt1 AND @dt2
