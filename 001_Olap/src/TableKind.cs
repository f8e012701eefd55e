/// <summary>
/// Вид таблицы в сценарии создания хранилища.
/// </summary>
internal enum TableKind
{
    /// <summary>Таблица с ключом или идентификатором.</summary>
    Merged,
    /// <summary>Таблица фактов без ключа.</summary>
    Fact,
    /// <summary>Таблица приращений.</summary>
    Increment
}
