using System;

namespace Redemption
{
  public static partial class RedemptionLoader
  {
    /**
     * The path to the 64-Bit version of the dll
     */
    public static string DllLocation64Bit;

    /**
     * The path to the 32-Bit version of the dll
     */
    public static string DllLocation32Bit;

    /// <summary>
    ///   <para>
    ///     Call this method to create a RDOSession object. You will be returned
    ///     with an object that implements <see cref="RDOSession"/>.
    ///   </para>
    /// </summary>
    public static RDOSession new_RDOSession()
    {
      return (RDOSession)NewRedemptionObject(new Guid("4A7ACE5F-9E1D-4976-99CA-527C8EBE8EC9"));
    }

    private static Guid IID_IClassFactory = new Guid("00000001-0000-0000-C000-000000000046");

    private static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

    /// <summary>
    /// The DLLs are expected next to the executing assembly. The public path fields are read only
    /// when the first object is created, so callers may change them before that.
    /// </summary>
    static RedemptionLoader()
    {
      var path = System.IO.Path.GetDirectoryName(System
          .Reflection.Assembly.GetExecutingAssembly().Location);

      DllLocation64Bit = path + "\\Cal4DesktopRDOx.dll";
      DllLocation32Bit = path + "\\Cal4DesktopRDO.dll";
    }

    private static IUnknown NewRedemptionObject(Guid guid)
    {

      object ppvObject = null;
      object v = null;

      // The library is loaded and DllGetClassObject looked up once, then both are cached. Later
      // calls reuse them until Unload clears the handle.
      if (_redemptionDllHandle.Equals(System.IntPtr.Zero))
      {
        // The process bitness picks the file: IntPtr.Size is 8 only in a 64-bit process, and a
        // process can load only a DLL of its own bitness.
        var dllLocation = (System.IntPtr.Size == 8) ? DllLocation64Bit : DllLocation32Bit;

        _redemptionDllHandle = Win32NativeMethods.LoadLibrary(dllLocation);

        if (_redemptionDllHandle.Equals(System.IntPtr.Zero))
        {
          throw new System.Exception(string.Format("Could not load '{0}'\nMake sure the dll exists.", dllLocation));
        }

        _DllGetClassObject = Win32NativeMethods.GetProcAddress(_redemptionDllHandle, "DllGetClassObject");

        if (_DllGetClassObject.Equals(System.IntPtr.Zero))
        {
          throw new System.Exception("Could not retrieve a pointer to the 'DllGetClassObject' function exported by the dll");
        }
      }

      var del = (DllGetClassObject)System.Runtime.InteropServices.Marshal
          .GetDelegateForFunctionPointer(_DllGetClassObject, typeof(DllGetClassObject));

      // The class factory comes straight from the DLL's export, so the class id need not be
      // registered in the registry.
      var result = del(ref guid, ref IID_IClassFactory, out v);

      // Only a zero HRESULT (S_OK) counts as success.
      if (result != 0)
      {
        throw new System.Exception("DllGetClassObject failed");
      }

      var classFactory = v as IClassFactory;
      // A null outer object means no aggregation. The new object is requested through IUnknown and
      // then cast by the caller.
      classFactory.CreateInstance(null, ref IID_IUnknown, out ppvObject);

      return ppvObject as IUnknown;
    }

    /// <summary>
    ///   You should call this method when you wish to unload the dll. This only needs
    ///   to be called if you are going to reload Redemption again later. This method
    ///   can be ignored otherwise
    /// </summary>
    public static void Unload(bool force)
    {
      if (_redemptionDllHandle.Equals(System.IntPtr.Zero))
      {
        return;
      }

      var ptr = Win32NativeMethods.GetProcAddress(_redemptionDllHandle, "DllCanUnloadNow");

      // if procPtr == 0 then the dll doesn't have COM refcounting
      if (!ptr.Equals(System.IntPtr.Zero) && !force)
      {
        var dll = (DllCanUnloadNow)(System.Runtime.InteropServices
          .Marshal.GetDelegateForFunctionPointer(ptr, typeof(DllCanUnloadNow)));

        var result = dll();

        if (result != 0)
        {
          return;
        }
      }

      Win32NativeMethods.FreeLibrary(_redemptionDllHandle);

      // A zeroed handle makes the next object creation load the library again.
      _redemptionDllHandle = System.IntPtr.Zero;
    }

    private static System.IntPtr _redemptionDllHandle = System.IntPtr.Zero;

    private static System.IntPtr _DllGetClassObject = System.IntPtr.Zero;

    private delegate int DllCanUnloadNow();

    private delegate int DllGetClassObject(ref Guid ClassId,
      ref Guid InterfaceId, [System.Runtime.InteropServices
        .Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out object ppunk);

    private class Win32NativeMethods
    {
      /// <summary>
      /// GetProcAddress exists only as an ANSI export, so export names are passed as ANSI strings.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
      public static extern System.IntPtr GetProcAddress(System.IntPtr hModule, string lpProcName);

      [System.Runtime.InteropServices.DllImport("kernel32.dll")]
      public static extern bool FreeLibrary(System.IntPtr hModule);

      /// <summary>
      /// The wide-character entry point keeps paths with non-ANSI characters intact.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
      public static extern System.IntPtr LoadLibrary(string lpFileName);
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("00000001-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    interface IClassFactory
    {
      /// <summary>
      /// The member order must match the COM vtable of IClassFactory. Reordering or removing
      /// members breaks the calls.
      /// </summary>
      void CreateInstance([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] object pUnkOuter,
        ref Guid refiid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface), System.Runtime.InteropServices.Out] out object ppunk);

      void LockServer(bool fLock);
    }
  }

  /// <summary>
  ///   The error thrown by the <see cref="RedemptionLoader"/> if
  ///   Redemption doesn't correctly initialise for some reason.
  ///   
  ///   <para>Normally this exception is caused by the dll being
  ///   missing or located in the wrong directory.</para>
  /// </summary>
  public class RedemptionException : System.Exception
  {
    public RedemptionException()
    {
    }
  }
}
