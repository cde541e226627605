namespace JalleLor.Core
{
    /// <summary>The functions of a data service, named where one function depends on another.</summary>
    public interface ICrudApiService
    {
        void Get();

        void CheckExists();

        void Read();

        void Create();

        void Update();

        void Delete();
    }
}
