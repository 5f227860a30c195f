-- Drops what create_core.sql and the DbObjects scripts create (Database.dropStaticSchema; batches are separated by GO).
-- First the class tables of the models (hierarchy2sql.xsl): the views of derived classes with their role tables, then the others.
DECLARE @name varchar(128), @role varchar(128)
DECLARE classes CURSOR LOCAL FOR
	SELECT [tableName], [roleTableName] FROM [drwifi_class] WHERE [tableName] IS NOT NULL ORDER BY [inheritanceLevel] DESC
OPEN classes
FETCH NEXT FROM classes INTO @name, @role
WHILE @@FETCH_STATUS = 0
BEGIN
	IF @role IS NULL
		EXEC('DROP TABLE [' + @name + ']')
	ELSE
	BEGIN
		EXEC('DROP VIEW [' + @name + ']')
		EXEC('DROP TABLE [' + @role + ']')
	END
	FETCH NEXT FROM classes INTO @name, @role
END
CLOSE classes
DEALLOCATE classes
GO
DROP PROCEDURE [sp_drwifi_remove_instance]
GO
DROP PROCEDURE [sp_drwifi_remove_member_instances]
GO
DROP PROCEDURE [sp_drwifi_get_rel]
GO
DROP PROCEDURE [sp_drwifi_find_left]
GO
DROP PROCEDURE [sp_drwifi_sysuptime_db_variable]
GO
DROP PROCEDURE [sp_drwifi_availability_db_variable_ex]
GO
DROP PROCEDURE [sp_drwifi_throughput_db_variable]
GO
DROP PROCEDURE [sp_drwifi_time_since_up_down_db_variable]
GO
DROP PROCEDURE [sp_drwifi_time_since_client_up_down_db_variable]
GO
DROP PROCEDURE [sp_drwifi_transform_octets]
GO
DROP VIEW [drwifi_referent]
GO
DROP TABLE [drwifi_bigint]
GO
DROP TABLE [drwifi_smallint]
GO
DROP TABLE [drwifi_tinyint]
GO
DROP TABLE [drwifi_int]
GO
DROP TABLE [drwifi_datetime]
GO
DROP TABLE [drwifi_double]
GO
DROP TABLE [drwifi_string]
GO
DROP TABLE [drwifi_boolean]
GO
DROP TABLE [drwifi_dataperiod]
GO
DROP TABLE [drwifi_winusers]
GO
DROP TABLE [drwifi_users]
GO
DROP TABLE [drwifi_task_event]
GO
DROP TABLE [drwifi_task_action]
GO
DROP TABLE [drwifi_agent_task_result]
GO
DROP TABLE [drwifi_agent_task]
GO
DROP TABLE [drwifi_agent]
GO
DROP TABLE [drwifi_reference]
GO
DROP TABLE [drwifi_instance]
GO
DROP TABLE [drwifi_attribute]
GO
DROP TABLE [drwifi_member]
GO
DROP TABLE [drwifi_class]
GO
DROP TABLE [drwifi_model]
GO
DROP TABLE [drwifi_db_object]
GO
