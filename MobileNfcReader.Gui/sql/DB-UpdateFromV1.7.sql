UPDATE [Settings] SET [Value] = '1.8' WHERE [Key] = 'Version';
