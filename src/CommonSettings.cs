namespace DimentionLine
{
    /// <summary>
    /// Общие настройки плагина
    /// </summary>
    class CommonSettings
    {
        // Плагин для внутреннего использования: панель "АР" выдается только после проверки в каталоге (StartClass.Access)
        public static bool forExternalUse = false;
    }
}
