-- Rebuilds an octet counter into one that keeps growing across device resets (as PreSave does for new samples): every
-- sample before @boundary (5000-01-01) after a drop below the previous raw value continues from the previous stored
-- one. Unless the last sample has its raw copy at sample time + (@boundary - 1900-01-01), the raw copies are
-- replaced by one for it.
-- Returns how many resets were found.
CREATE PROCEDURE [sp_drwifi_transform_octets] @instanceId int, @attributeId int, @boundary datetime AS
	DECLARE @ts datetime, @value bigint, @store bigint, @prevOrig bigint, @prevStored bigint, @lastTs datetime, @count int
	SET @count = 0
	DECLARE octets CURSOR LOCAL FOR SELECT [timestamp], [value] FROM [drwifi_bigint]
		WHERE [instanceId] = @instanceId AND [attributeId] = @attributeId AND [value] IS NOT NULL AND [timestamp] < @boundary
		ORDER BY [timestamp]
	OPEN octets
	FETCH NEXT FROM octets INTO @ts, @value
	WHILE @@FETCH_STATUS = 0
	BEGIN
		SET @store = @value
		IF @lastTs IS NOT NULL
		BEGIN
			IF @value < @prevOrig
			BEGIN
				SET @store = @value + @prevStored
				SET @count = @count + 1
			END
			ELSE
				SET @store = @value + @prevStored - @prevOrig
			IF @store <> @value
				UPDATE [drwifi_bigint] SET [value] = @store
					WHERE [instanceId] = @instanceId AND [attributeId] = @attributeId AND [timestamp] = @ts
		END
		SET @prevOrig = @value
		SET @prevStored = @store
		SET @lastTs = @ts
		FETCH NEXT FROM octets INTO @ts, @value
	END
	CLOSE octets
	DEALLOCATE octets
	SET @lastTs = DATEADD(day, DATEDIFF(day, '19000101', @boundary), @lastTs)
	IF @lastTs IS NOT NULL AND NOT EXISTS (SELECT * FROM [drwifi_bigint]
		WHERE [instanceId] = @instanceId AND [attributeId] = @attributeId AND [timestamp] = @lastTs)
	BEGIN
		DELETE FROM [drwifi_bigint] WHERE [instanceId] = @instanceId AND [attributeId] = @attributeId AND [timestamp] >= @boundary
		INSERT INTO [drwifi_bigint] ([instanceId], [attributeId], [timestamp], [value])
			VALUES (@instanceId, @attributeId, @lastTs, @prevOrig)
	END
	SELECT @count
