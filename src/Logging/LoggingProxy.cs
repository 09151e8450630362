/*
 * Wraps an instance of T in a remoting transparent proxy so that each call made through it is
 * timed and logged with the current Windows identity, the method name and its input arguments.
 * Create builds the proxy, and the runtime routes each call on the returned object to Invoke.
 * Invoke passes a description from InfoToLog and a reflective call on the wrapped instance to
 * Insights.Tracker.LogExecutionTimeOf. Exceptions go back to the caller inside a ReturnMessage
 * rather than escaping Invoke.
 */
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Security.Principal;
using Infrastructure.Core.Logging;

namespace Infrastructure.Core.Logging
{
    public class LoggingProxy<T> : RealProxy
    {
        private readonly T decoratedInstance;

        private LoggingProxy(T decoratedInstance)
            : base(typeof(T))
        {
            this.decoratedInstance = decoratedInstance;
        }

        public static T Create(T instance)
        {
            // RealProxy can only build this proxy when T is an interface or a MarshalByRefObject
            // type.
            return (T)new LoggingProxy<T>(instance).GetTransparentProxy();
        }
        public override IMessage Invoke(IMessage msg)
        {
            var methodCall = (IMethodCallMessage)msg;
            var method = (MethodInfo)methodCall.MethodBase;
            try
            {
                return Insights.Tracker.LogExecutionTimeOf(
                  InfoToLog(methodCall, method),
                  () =>
                  {
                      // All arguments are passed, so out and ref parameters are written back to the
                      // caller.
                      var args = methodCall.Args;
                      var result = method.Invoke(decoratedInstance, args);
                      return new ReturnMessage(result, args, args.Length, methodCall.LogicalCallContext, methodCall);
                  });
                  
            }
            catch (Exception e)
            {
                // Unwrap the Reflection exception.
                if ((e is TargetInvocationException) && (e.InnerException != null))
                {
                    return new ReturnMessage(e.InnerException, msg as IMethodCallMessage);
                }
                return new ReturnMessage(e, msg as IMethodCallMessage);
            }
        }

        public string InfoToLog(IMethodCallMessage methodCall, MethodInfo methodInfo)
        {
            var argsToLog = "";
            for (int i = 0; i < methodCall.InArgCount; i++)
            {
                // Only input arguments are listed, each as " name=>value" by string concatenation,
                // so a null argument prints as empty; e.g. Save(5, "a") with parameters id and
                // name gives " id=>5 name=>a".
                argsToLog += " " + methodCall.GetArgName(i) + "=>" + methodCall.GetInArg(i);
            }
            return "(" + WindowsIdentity.GetCurrent().Name + ") " + methodInfo.DeclaringType.FullName + "." + methodInfo.Name + " " + argsToLog;
        }
    }
}
