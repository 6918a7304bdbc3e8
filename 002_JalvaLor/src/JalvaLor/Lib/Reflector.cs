/*
 * Wraps reflection and COM late binding so that failures surface as LibException, with a readable
 * message and the original exception as inner. MethodCall chains the other helpers: LoadAssembly
 * loads a DLL from a path and GetTypeFromAssembly resolves the class. CreateInstance then builds
 * an object when the method is not static, and the method is invoked with the given arguments.
 * VBMethodCall instead finds a registered COM class by ProgID and calls the method by name.
 */
using System;
using System.Reflection;

namespace JalvaLor.Lib
{
    public static class Reflector
    {
        /// <summary>
        /// Activator.CreateInstance(Type) calls the type's public parameterless constructor. Each
        /// framework exception it raises is rethrown as LibException with the original as inner
        /// exception.
        /// </summary>
        public static object CreateInstance(Type type)
        {
            if (type == null)
                throw new LibException("Parameter: type cannot be null.");

            object result = null;
            try
            {
                result = Activator.CreateInstance(type);
            }
            catch (ArgumentException AE)
            {
                string err = "The type '" + type + "' is not a valid type.";
                throw new LibException(err, AE);
            }
            catch (NotSupportedException NSE)
            {
                string err = "The type cannot be an array, builder, TypedReference etc is not supported.";
                throw new LibException(err, NSE);
            }
            catch (TargetInvocationException TE)
            {
                // The constructor's own exception is inside TE, so callers need the inner chain to
                // see what failed.
                string err = "The constructor being called for type '" + type + "' throwed an exception.";
                throw new LibException(err, TE);
            }
            catch (MethodAccessException ME)
            {
                string err = "The caller does not have permission to call the constructor for type '" + type + "'.";
                throw new LibException(err, ME);
            }
            catch (MissingMethodException MME)
            {
                string err = "No matching public constructor was found for type '" + type + "'.";
                throw new LibException(err, MME);
            }
            catch (MemberAccessException MAE)
            {
                // Catches the remaining MemberAccessException cases, such as an abstract type. Its
                // subclasses MethodAccessException and MissingMethodException must keep their
                // handlers above this one, or C# rejects them as unreachable.
                string err = "Cannot create an instance of an abstract class or this member was invoked with a late-binding mechanism.";
                throw new LibException(err, MAE);
            }
            catch (TypeLoadException TLE)
            {
                string err = "The type '" + type + "' cannot be found or invalid in the assembly.";
                throw new LibException(err, TLE);
            }
            return result;
        }

        /// <summary>
        /// Exceptions from type resolution, including failures to load dependent assemblies, are
        /// rethrown as LibException naming the class.
        /// </summary>
        public static Type GetTypeFromAssembly(Assembly assembly, string className) 
        {
            if (assembly == null)
                throw new LibException("Parameter: assembly cannot be null.");
            if (string.IsNullOrEmpty(className))
                throw new LibException("Parameter: className cannot be null or empty.");

            Type t = null;
            try
            {
                // Passing true makes GetType throw instead of returning null, so a returned type
                // is never null. className must be the namespace-qualified name.
                t = assembly.GetType(className, true);
            }
            catch (ArgumentException AE) {
                string err = "The class name '" + className + "' is invalid or the length exceeds 1024 chars.";
                throw new LibException(err, AE);
            }
            catch (TypeLoadException TLE) {
                string err = "The class name '" + className + "' cannot be found in the assembly.";
                throw new LibException(err, TLE);
            }
            catch (System.IO.FileNotFoundException FNFE) {
                string err = "The class name '" + className + "' requires a dependent assembly that could not be found.";
                throw new LibException(err, FNFE);
            }
            catch (System.IO.FileLoadException FLE) {
                string err = "The class name '" + className + "' requires a dependent assembly that was found but could not be loaded.";
                throw new LibException(err, FLE);
            }
            catch (BadImageFormatException BFE) {
                string err = "The class name '" + className + "' requires a dependent assembly, but the file is not a valid assembly or the assembly was complied in higher version complier than the executing one.";
                throw new LibException(err, BFE);
            }
            return t;
        }

        public static Assembly LoadAssembly(string dllName) 
        {
            if(string.IsNullOrEmpty(dllName))
                throw new LibException("Parameter: dllName cannot be null or empty.");
                
            Assembly assembly = null;
            try
            {
                // Assembly.LoadFrom takes a file path; a relative path is resolved against the
                // current directory.
                assembly = Assembly.LoadFrom(dllName);
            }
            catch (System.IO.FileNotFoundException FNFE)
            {
                string err = "The dll '" + dllName + "' was not found in the system.";
                throw new LibException(err, FNFE);
            }
            catch (System.IO.PathTooLongException PTLE) {
                string err = "The dll name '" + dllName + "' is longer than MAX_PATH characters.";
                throw new LibException(err, PTLE);
            }
            catch (System.IO.FileLoadException FLE) {
                string err = "The dll '" + dllName + "' was found, but could not be loaded.";
                throw new LibException(err, FLE);
            }
            catch (BadImageFormatException BFE) {
                string err = "The assembly file is not a valid assembly or the assembly was complied in higher version complier than the executing one.";
                throw new LibException(err, BFE);
            }
            return assembly;
        }

        /// <summary>
        /// dllName and className are checked by LoadAssembly and GetTypeFromAssembly, and their
        /// LibExceptions are rewrapped by the final handler below.
        /// </summary>
        public static object MethodCall(string dllName, string className, string methodName, object[] parameters)
        {
            // The parameters can be Null/Empty or have no parameter for the called function, hence not validated.
            if (string.IsNullOrEmpty(methodName))
                throw new LibException("Parameter: methodName cannot be null or empty.");

            object result = null;
            try
            {
                Assembly assembly = LoadAssembly(dllName);
                Type t = GetTypeFromAssembly(assembly, className);
                
                // GetMethod(string) finds public methods only; an overloaded name raises
                // AmbiguousMatchException.
                MethodInfo mInfo = t.GetMethod(methodName);
                if (mInfo == null)
                    throw new LibException("The method '" + methodName + "' was not found in the dll.");
                
                object instance = null;
                // Static methods are invoked with a null target; otherwise a new instance is
                // created for this call alone.
                if(!mInfo.IsStatic)
                    instance = CreateInstance(t);
                
                // Invoke raises ArgumentException for arguments of the wrong type and
                // TargetParameterCountException for the wrong number. An exception thrown by the
                // method itself arrives wrapped in TargetInvocationException.
                result = mInfo.Invoke(instance, parameters);
            }
            catch (System.Reflection.AmbiguousMatchException AME)
            {
                string err = "More than one method is found in the dll with the name '" + methodName + "'.";
                throw new LibException(err, AME);
            }
            catch (ArgumentException AE)
            {
                string err = "The elements of the parameters array do not match the signature of the method '" + methodName + "'.";
                throw new LibException(err, AE);
            }
            catch (TargetInvocationException TIE)
            {
                string err = "The method '" + methodName + "' throwed an exception.";
                throw new LibException(err, TIE);
            }
            catch (TargetParameterCountException TPCE)
            {
                string err = "Number of parameters passed for the target method in dll is mismatching.";
                throw new LibException(err, TPCE);
            }
            catch (MethodAccessException MAE)
            {
                string err = "The caller does not have permission to call the method '" + methodName + "'.";
                throw new LibException(err, MAE);
            }
            catch (Exception LE)
            {
                // Any other exception, including the LibExceptions from the helpers and the
                // missing-method check above, is rewrapped with its message kept. Callers may
                // therefore get a LibException whose inner exception is itself a LibException.
                throw new LibException(LE.Message, LE);
            }
            return result;
        }

        /// <summary>
        /// Calls a method on a registered COM class through late binding. The ProgID is dllName and
        /// className joined by a dot. throwOnError decides whether an unknown ProgID throws or
        /// makes the method return null. Exceptions from creating or calling the object are not
        /// wrapped.
        /// </summary>
        public static object VBMethodCall(string dllName, string className, string methodName, bool throwOnError, object[] parameters)
        {
            if (string.IsNullOrEmpty(dllName))
                throw new LibException("Parameter: dllName cannot be null.");
            if (string.IsNullOrEmpty(className))
                throw new LibException("Parameter: className cannot be null or empty.");
            if (string.IsNullOrEmpty(methodName))
                throw new LibException("Parameter: methodName cannot be null or empty.");

            // Look up the TypeInfo object that represents the component's type
            // INFO: By using the ProgID, you avoid having to provide the GUID that identifies the class or type library.
            Type type = Type.GetTypeFromProgID(dllName + "." + className, throwOnError);
            // Without throwOnError an unregistered ProgID gives no type, and so no result.
            if (type == null)
                return null;

            // Create an instance of the requested class (COM creates its object)
            object instance = Activator.CreateInstance(type);
            // InvokeMember binds the method by name at run time, so a wrong name or argument list
            // is found only here.
            return type.InvokeMember(methodName, BindingFlags.InvokeMethod, null, instance, parameters);
        }
    }
}
