-- Removes the instances and references held by a member in instances of a class; returns how many went.
CREATE PROCEDURE [sp_drwifi_remove_member_instances] @memberId int, @classId int AS
	DECLARE @count int, @id int
	DELETE FROM [drwifi_reference] WHERE [memberId] = @memberId
		AND [ownerId] IN (SELECT [id] FROM [drwifi_instance] WHERE [classId] = @classId)
	SET @count = @@ROWCOUNT
	DECLARE insts CURSOR LOCAL FOR SELECT i.[id] FROM [drwifi_instance] i, [drwifi_instance] o
		WHERE i.[memberId] = @memberId AND o.[id] = i.[ownerId] AND o.[classId] = @classId
	OPEN insts
	FETCH NEXT FROM insts INTO @id
	WHILE @@FETCH_STATUS = 0
	BEGIN
		EXEC [sp_drwifi_remove_instance] @id
		SET @count = @count + 1
		FETCH NEXT FROM insts INTO @id
	END
	CLOSE insts
	DEALLOCATE insts
	SELECT @count
