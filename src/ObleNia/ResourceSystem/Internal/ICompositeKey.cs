namespace ObleNia.ResourceSystem.Internal
{
    /// <summary>
    /// Key split into a group part and a resource name part, with FullKey as the combined form.
    /// </summary>
    public interface ICompositeKey
    {
        string FullKey { get; }
        string GroupName { get; set; }  //изменяемое свойство - если ресурс для множества групп
        string ResourceName { get; set; } //изменяемое свойство - если ресурс не имеет вложенности
        bool Valid { get; }
        bool HasResourceName { get; }
    }
}
