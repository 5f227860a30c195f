-- How long an access point has been up or down: its latest Status (1 = up) and since when that status holds, the first
-- sample after the last one with the other status; while up, no later than its boot time by the latest SysUpTime sample.
CREATE PROCEDURE [sp_drwifi_time_since_up_down_db_variable] @id int, @statusAttributeId int, @upTimeAttributeId int AS
	DECLARE @status tinyint, @since datetime, @boot datetime
	SELECT TOP 1 @status = [value] FROM [drwifi_boolean]
		WHERE [instanceId] = @id AND [attributeId] = @statusAttributeId AND [value] IS NOT NULL
		ORDER BY [timestamp] DESC
	SELECT @since = MIN(b.[timestamp]) FROM [drwifi_boolean] b
		WHERE b.[instanceId] = @id AND b.[attributeId] = @statusAttributeId AND b.[value] = @status
			AND NOT EXISTS (SELECT * FROM [drwifi_boolean] o WHERE o.[instanceId] = @id
				AND o.[attributeId] = @statusAttributeId AND o.[value] <> @status AND o.[timestamp] > b.[timestamp])
	IF @status = 1
	BEGIN
		SELECT TOP 1 @boot = DATEADD(second, -CAST([value] / 100 AS int), [timestamp]) FROM [drwifi_bigint]
			WHERE [instanceId] = @id AND [attributeId] = @upTimeAttributeId AND [value] IS NOT NULL
			ORDER BY [timestamp] DESC
		IF @boot < @since SET @since = @boot
	END
	SELECT @id AS [id], @status AS [status], @since AS [since]
