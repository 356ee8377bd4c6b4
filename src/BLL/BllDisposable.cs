using System;

namespace BLL
{
    /// <summary>
    /// Disposable base class of the business layer classes.
    /// </summary>
    public class BllDisposable : IDisposable
    {
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
