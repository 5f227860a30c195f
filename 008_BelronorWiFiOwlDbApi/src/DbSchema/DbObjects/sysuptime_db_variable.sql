-- Up intervals of an access point from its SysUpTime samples (hundredths of a second since boot) in [@dt1, @dt2]:
-- each sample gives [from, to] = [sample time - uptime, sample time]; in time order.
CREATE PROCEDURE [sp_drwifi_sysuptime_db_variable] @id int, @attributeId int, @dt1 datetime, @dt2 datetime AS
	SELECT DATEADD(second, -CAST([value] / 100 AS int), [timestamp]) AS [from], [timestamp] AS [to]
		FROM [drwifi_bigint]
		WHERE [instanceId] = @id AND [attributeId] = @attributeId AND [value] IS NOT NULL
			AND [timestamp] BETWEEN @dt1 AND @dt2
		ORDER BY [timestamp]
