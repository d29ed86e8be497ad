UPDATE [Settings] SET [Value] = '1.6' WHERE [Key] = 'Version';
