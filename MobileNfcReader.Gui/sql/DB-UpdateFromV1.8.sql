UPDATE [Settings] SET [Value] = '1.9' WHERE [Key] = 'Version';
