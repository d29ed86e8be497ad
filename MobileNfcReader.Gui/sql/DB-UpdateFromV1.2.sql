UPDATE [Settings] SET [Value] = '1.3' WHERE [Key] = 'Version';
