/*
 * Builds, on first use, an in-memory dynamic type whose instances hold a SchemaObjects.Trace and
 * forward each event to that trace's OnTraceEvent. The caller passes the event-args type so the
 * generated method has the signature (object, args type) a handler for that event needs. The
 * finished type is cached in static fields; later calls get it back unchanged, whatever type they
 * pass.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Zalbemex.TraceAnalyzer.BI.Common.SchemaObjects;

namespace Zalbemex.TraceAnalyzer.BI.Common
{
    public class AssemblyEmitHelper
    {
        private  static AssemblyBuilder asmBuilder;
        private static ModuleBuilder modBuilder;
        static Type bridgeType;

        public static Type GetTraceEventBridgeType(Type typeTraceEventArgs)
        {
            if (asmBuilder == null)
            {
                AssemblyName asmName = new AssemblyName();
                asmName.Name = "TraceEventBridge";
                AppDomain curDomain = Thread.GetDomain();

                // Run access keeps the assembly in memory only; it cannot be saved.
                asmBuilder = curDomain.DefineDynamicAssembly(asmName, AssemblyBuilderAccess.Run);
                modBuilder = asmBuilder.DefineDynamicModule(asmName.Name); //Create the module.

                //define type to hold the active trace
                TypeBuilder bridgeTypeBuilder = modBuilder.DefineType("TraceEventBridgeType", TypeAttributes.Public);
                FieldBuilder traceField = bridgeTypeBuilder.DefineField("_trace", typeof(Trace),
                    FieldAttributes.Private);

                //define constructor
                ConstructorInfo objInfo = Type.GetType("System.Object").GetConstructor(new Type[0]);

                // The constructor takes the Trace to forward to.
                ConstructorBuilder ctor = bridgeTypeBuilder.DefineConstructor(MethodAttributes.Public,
                    CallingConventions.Standard,
                    new Type[] { typeof(Trace) });
                ILGenerator ctorIL = ctor.GetILGenerator();
                // Constructor body: call Object's parameterless constructor on this, then store
                // the Trace argument in _trace.
                ctorIL.Emit(OpCodes.Ldarg_0);
                ctorIL.Emit(OpCodes.Call, objInfo);
                ctorIL.Emit(OpCodes.Ldarg_0);
                ctorIL.Emit(OpCodes.Ldarg_1);
                ctorIL.Emit(OpCodes.Stfld, traceField);        //move trace in
                ctorIL.Emit(OpCodes.Ret);

                //define OnTraceEvent function

                MethodBuilder eventMethod = bridgeTypeBuilder.DefineMethod("OnTraceEvent",
                    MethodAttributes.Public,
                    typeof(void), new Type[] { typeof(object), typeTraceEventArgs });
                ILGenerator ilEvent = eventMethod.GetILGenerator();
                // Pushes _trace, then sender and event args, and calls Trace.OnTraceEvent with
                // them.
                ilEvent.Emit(OpCodes.Ldarg_0);
                ilEvent.Emit(OpCodes.Ldfld, traceField);  //load trace to stack
                ilEvent.Emit(OpCodes.Ldarg_1);
                ilEvent.Emit(OpCodes.Ldarg_2);
                // GetMethod by name needs exactly one public OnTraceEvent on Trace, or the lookup
                // throws for an ambiguous match.
                ilEvent.Emit(OpCodes.Call, typeof(Trace).GetMethod("OnTraceEvent")); //call trace.OnTraceEvent
                ilEvent.Emit(OpCodes.Ret);

                bridgeType = bridgeTypeBuilder.CreateType();
            }
            return bridgeType;
        }
    }
}
