namespace LorneLix.Licence
{
    /// <summary>
    /// Keeps the local licence data between runs.
    /// </summary>
    public interface IPersistanceProvider
    {
        bool HasData { get; }

        string Load();

        void Save(string data);

        void Delete();
    }
}
