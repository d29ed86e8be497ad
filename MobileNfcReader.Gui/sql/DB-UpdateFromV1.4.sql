ALTER TABLE [Lock] ADD COLUMN [LowBatteryFunction] TEXT;
UPDATE [Settings] SET [Value] = '1.5' WHERE [Key] = 'Version';
