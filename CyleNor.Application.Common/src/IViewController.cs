namespace CyleNor.Application.Common
{
    /// <summary>
    /// Defines the controller behind a view (the main controller and the application controllers).
    /// A view hands it out by GetController(); callers cast it to the concrete controller they know.
    /// </summary>
    public interface IViewController
    {
    }
}
