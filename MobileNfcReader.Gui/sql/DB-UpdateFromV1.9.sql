UPDATE [Settings] SET [Value] = '1.10' WHERE [Key] = 'Version';
