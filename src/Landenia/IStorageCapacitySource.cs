namespace Landenia
{
    /// <summary>
    /// Источник текущей вместимости склада.
    /// Реализации могут быть как статичными (фиксированная ёмкость),
    /// так и динамическими (зависеть от комнат).
    /// </summary>
    public interface IStorageCapacitySource
    {
        /// <summary>
        /// Read on every access, so dynamic sources can return a different value each time.
        /// </summary>
        int Capacity { get; }
    }
}
