// Stand-in (see the project file): raises an exception, caught by the code, to the error log.
using System;
using System.Web;

namespace Elmah
{
    public class ErrorSignal
    {
        private readonly HttpContext _context;

        private ErrorSignal(HttpContext context)
        {
            _context = context;
        }

        public static ErrorSignal FromCurrentContext()
        {
            return new ErrorSignal(HttpContext.Current);
        }

        public void Raise(Exception e)
        {
            ErrorLog.GetDefault(_context).Log(new Error(e, _context));
        }
    }
}
