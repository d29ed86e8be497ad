UPDATE [Settings] SET [Value] = '1.11' WHERE [Key] = 'Version';
