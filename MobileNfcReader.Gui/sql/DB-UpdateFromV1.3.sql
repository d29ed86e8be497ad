ALTER TABLE [Lock] ADD COLUMN [IsOpenOnLowBatteryEnabled] TEXT;
UPDATE [Settings] SET [Value] = '1.4' WHERE [Key] = 'Version';
