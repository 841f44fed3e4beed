// Stand-in (see the project file): the application registers its middlewares in order; Build makes
// each one over the next, the last over the host's end of the pipeline.
using System;
using System.Collections.Generic;
using System.Linq;
using Owin;

namespace Microsoft.Owin.Host.SystemWeb
{
    public class AppBuilder : IAppBuilder
    {
        private readonly List<Tuple<Type, object[]>> _middlewares = new List<Tuple<Type, object[]>>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var type = middleware as Type;
            if (type == null || !typeof(OwinMiddleware).IsAssignableFrom(type))
                throw new NotSupportedException("Only OwinMiddleware types can be registered: " + middleware);
            _middlewares.Add(Tuple.Create(type, args ?? new object[0]));
            return this;
        }

        public OwinMiddleware Build(OwinMiddleware end)
        {
            OwinMiddleware next = end;
            foreach (var middleware in Enumerable.Reverse(_middlewares))
                next = (OwinMiddleware)Activator.CreateInstance(middleware.Item1, new object[] { next }.Concat(middleware.Item2).ToArray());
            return next;
        }
    }
}
