namespace ObleNia
{
    /// <summary>
    /// Items are reached by index or by name; the int and string overloads of Insert, Remove and
    /// IndexOf are chosen by argument type.
    /// </summary>
    public interface IInventory
    {
        IInventoryItem this[int index] { get; }

        IInventoryItem this[string name] { get; }

        /// <summary>
        /// Добавляет предмет в инвентарь
        /// </summary>
        /// <param name="name">Имя предмета</param>
        void Add(string name, bool serialize = false);
        /// <summary>
        /// Takes no serialize flag; Add(string) has one, defaulting to false.
        /// </summary>
        void Add(IInventoryItem inventoryItem);

        void Insert(int index, string name);
        void Insert(int index, IInventoryItem inventoryItem);

        /// <summary>
        /// Заменяет существующий предмет в инвентаре на новый
        /// </summary>
        /// <returns><c>true</c>,если существующий предмет найден в инветаре</returns>
        bool Replace(string existsItem, IInventoryItem newItem);

        /// <summary>
        /// Обменивает два существующих предмета местами
        /// </summary>
        bool Exchange(string existsItem1, string existsItem2);

        void Clear();

        void Destroy();

        /// <summary>
        /// Удаляет предмет из инвентаря
        /// </summary>
        /// <param name="name">Имя предмета</param>
        void Remove(string name, bool serialize= false);
        /// <summary>
        /// No serialize flag here; Remove(string) defaults it to false.
        /// </summary>
        void Remove(int index);

        int Count { get; }

        /// <summary>
        /// Определяет, есть ли во всем загруженном инвентаре этот предмет
        /// </summary>
        bool HasItem(string name);

        /// <summary>
        /// Возвращает позицию первого вхождения текущего инвентаря
        /// </summary>
        int IndexOf(string name);
        int IndexOf(IInventoryItem item);

        void UpdateResourceKeys();
    }
}
