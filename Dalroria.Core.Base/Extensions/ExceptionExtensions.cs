namespace Dalroria.Core.Base.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// The exception followed by its inner exceptions.
        /// </summary>
        public static IEnumerable<Exception> GetAllExceptions(this Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                yield return e;
            }
        }
    }
}
