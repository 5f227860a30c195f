-- How long a Wi-Fi client has been associated or not, by its AssociationList$Cardinality samples: associated while the
-- latest sample is above 0 and not older than @duration seconds. One row when there are samples, none otherwise.
CREATE PROCEDURE [sp_drwifi_time_since_client_up_down_db_variable] @id int, @attributeId int, @duration int AS
	DECLARE @last datetime, @associated int, @since datetime
	SELECT TOP 1 @last = [timestamp], @associated = CASE WHEN [value] > 0 THEN 1 ELSE 0 END FROM [drwifi_tinyint]
		WHERE [instanceId] = @id AND [attributeId] = @attributeId AND [value] IS NOT NULL
		ORDER BY [timestamp] DESC
	IF @last IS NULL RETURN
	IF @associated = 1 AND DATEDIFF(second, @last, GETUTCDATE()) > @duration
		SELECT @associated = 0, @since = @last
	ELSE
		SELECT @since = MIN(c.[timestamp]) FROM [drwifi_tinyint] c
			WHERE c.[instanceId] = @id AND c.[attributeId] = @attributeId AND c.[value] IS NOT NULL
				AND CASE WHEN c.[value] > 0 THEN 1 ELSE 0 END = @associated
				AND NOT EXISTS (SELECT * FROM [drwifi_tinyint] o WHERE o.[instanceId] = @id AND o.[attributeId] = @attributeId
					AND o.[value] IS NOT NULL AND CASE WHEN o.[value] > 0 THEN 1 ELSE 0 END <> @associated
					AND o.[timestamp] > c.[timestamp])
	SELECT @id AS [id], CAST(@associated AS bit) AS [associated], @since AS [since]
