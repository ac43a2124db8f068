namespace Jalvarex.Lib.Services
{
    /// <summary>
    /// Application properties given to the WorkerService.
    /// </summary>
    public interface IProperties
    {
    }
}
