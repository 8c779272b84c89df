namespace GarvaBex
{
    /// <summary>
    /// Состояние авторизации терминала: "--" нет доступа, "R-" только чтение, "RW" чтение и запись
    /// </summary>
    public enum AuthState { Null, noRnoW, RnoW, RW }
}
