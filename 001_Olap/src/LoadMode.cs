/// <summary>
/// Способ загрузки таблицы в потоке данных.
/// </summary>
internal enum LoadMode
{
    /// <summary>Загрузка без особых правил.</summary>
    Default,
    /// <summary>Содержимое таблицы заменяется.</summary>
    Replace,
    /// <summary>Строки добавляются.</summary>
    Append,
    /// <summary>Ключи GUID заменяются ключами измерений.</summary>
    Lookup,
    /// <summary>Ключи GUID передаются вместе с исходными значениями.</summary>
    Source,
    /// <summary>Загружаются только измененные данные.</summary>
    ModifiedData
}
