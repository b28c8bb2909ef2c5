public delegate void GameEventHandler<T>(T e);
