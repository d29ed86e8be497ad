UPDATE [Settings] SET [Value] = '1.7' WHERE [Key] = 'Version';
