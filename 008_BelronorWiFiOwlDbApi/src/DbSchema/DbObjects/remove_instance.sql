-- Removes an instance with its owned instances, references, agent row, measurements and data periods;
-- its class table rows go with drwifi_instance (ON DELETE CASCADE).
CREATE PROCEDURE [sp_drwifi_remove_instance] @id int AS
	DECLARE @child int
	DECLARE children CURSOR LOCAL FOR SELECT [id] FROM [drwifi_instance] WHERE [ownerId] = @id
	OPEN children
	FETCH NEXT FROM children INTO @child
	WHILE @@FETCH_STATUS = 0
	BEGIN
		EXEC [sp_drwifi_remove_instance] @child
		FETCH NEXT FROM children INTO @child
	END
	CLOSE children
	DEALLOCATE children
	DELETE FROM [drwifi_reference] WHERE [instanceId] = @id OR [ownerId] = @id
	DELETE FROM [drwifi_agent] WHERE [instanceId] = @id
	DELETE FROM [drwifi_dataperiod] WHERE [instanceId] = @id
	DELETE FROM [drwifi_boolean] WHERE [instanceId] = @id
	DELETE FROM [drwifi_string] WHERE [instanceId] = @id
	DELETE FROM [drwifi_double] WHERE [instanceId] = @id
	DELETE FROM [drwifi_datetime] WHERE [instanceId] = @id
	DELETE FROM [drwifi_int] WHERE [instanceId] = @id
	DELETE FROM [drwifi_tinyint] WHERE [instanceId] = @id
	DELETE FROM [drwifi_smallint] WHERE [instanceId] = @id
	DELETE FROM [drwifi_bigint] WHERE [instanceId] = @id
	DELETE FROM [drwifi_instance] WHERE [id] = @id
