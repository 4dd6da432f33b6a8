// Сервисы, на которые G держит ссылки (пока без членов).
public class Service { }

public class LocSystem { }

public class SceneLoader { }
