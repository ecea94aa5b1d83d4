using AspectInjector.Broker;
using System;
using System.Diagnostics;

namespace Manager.LogHandlers
{
    /// <summary>
    /// Marks a handler method whose calls are logged: one line before the call with the class,
    /// the method and the argument values, and one after it with the method and its result.
    /// </summary>
    [Aspect(Scope.Global)]
    [Injection(typeof(LogAspect))]
    [AttributeUsage(AttributeTargets.Method)]
    public class LogAspect : Attribute
    {
        [Advice(Kind.Before)]
        public void Before([Argument(Source.Type)] Type type, [Argument(Source.Name)] string name, [Argument(Source.Arguments)] object[] arguments)
        {
            Debug.WriteLine($"{type.Name}.{name}({string.Join(", ", arguments)})");
        }

        [Advice(Kind.After)]
        public void After([Argument(Source.Name)] string name, [Argument(Source.ReturnValue)] object result)
        {
            Debug.WriteLine($"{name} => {result}");
        }
    }
}
