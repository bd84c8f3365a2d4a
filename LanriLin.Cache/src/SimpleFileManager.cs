/*
 * Wraps the Java class com/lanrilin/cache/SimpleFileManager as a managed object that implements
 * IFileManager. Calls made from C# go out through _members, which finds each Java method by a
 * "name.signature" key and invokes it on this object's handle. Calls that Java makes into a C#
 * subclass come back through the Get*Handler methods. Their cached delegates point at the static
 * n_ methods, which turn JNI handles into managed objects and then call the virtual member. Every
 * outgoing call that sends a string creates a JNI reference for it and deletes that reference in a
 * finally block.
 */
using System;
using Android.Runtime;
using Java.IO;

namespace LanriLin.Cache
{
    [Register("com/lanrilin/cache/SimpleFileManager", DoNotGenerateAcw = true)]
    public class SimpleFileManager : Java.Lang.Object, IFileManager
    {
        /// <summary>
        /// The runtime uses this constructor to wrap a Java instance that already exists. The
        /// transfer argument says whether this wrapper takes ownership of javaReference.
        /// </summary>
        protected SimpleFileManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        [Register(".ctor", "(Ljava/io/File;)V", "")]
        public unsafe SimpleFileManager(File dir) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // If a handle is already set, a Java instance is already bound to this object, so a
            // second instance is not created.
            if (Handle != IntPtr.Zero)
                return;

            Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue[1];
            // A null dir is sent to Java as a null reference.
            __args[0] = new Java.Interop.JniArgumentValue(dir == null ? IntPtr.Zero : dir.Handle);
            // Passing GetType() makes the new Java instance match the runtime type, so a C#
            // subclass gets its matching Java class rather than the base class.
            var __r = _members.InstanceMethods.StartCreateInstance("(Ljava/io/File;)V", GetType(), __args);
            // The object takes over the local reference returned by StartCreateInstance, and
            // FinishCreateInstance then runs the Java (File) constructor on it.
            SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance("(Ljava/io/File;)V", this, __args);
            // Keeps dir alive until the JNI call has finished, so its handle stays valid while
            // Java uses it.
            GC.KeepAlive(dir);
        }
        
#pragma warning disable 0169
        /// <summary>
        /// Each field caches the delegate for one Java method. Its getter fills it on first use and
        /// returns the same delegate after that.
        /// </summary>
        static Delegate cb_accept_Ljava_io_File_Ljava_lang_String_;
        static Delegate cb_delete_Ljava_lang_String_;
        static Delegate cb_exists_Ljava_lang_String_;
        static Delegate cb_get_Ljava_lang_String_;
        static Delegate cb_journal;
        static Delegate cb_prepare;
#pragma warning restore 0169

        static Delegate GetAccept_Ljava_io_File_Ljava_lang_String_Handler()
        {
            if (cb_accept_Ljava_io_File_Ljava_lang_String_ == null)
                cb_accept_Ljava_io_File_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new Func<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>(n_Accept_Ljava_io_File_Ljava_lang_String_));
            return cb_accept_Ljava_io_File_Ljava_lang_String_;
        }

        /// <summary>
        /// Entry point for Java calls to accept. The arguments are wrapped with DoNotTransfer
        /// because the Java caller still owns those references.
        /// </summary>
        static IntPtr n_Accept_Ljava_io_File_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_extFile, IntPtr native_name)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var extFile = GetObject<File>(native_extFile, JniHandleOwnership.DoNotTransfer);
            string name = JNIEnv.GetString(native_name, JniHandleOwnership.DoNotTransfer);
            // Because the call goes through the virtual Accept, a C# override runs. Its result
            // goes back to Java as a new local reference.
            return JNIEnv.ToLocalJniHandle( __this.Accept (extFile, name));
        }

        [Register("accept", "(Ljava/io/File;Ljava/lang/String;)Ljava/io/File;", "GetAccept_Ljava_io_File_Ljava_lang_String_Handler")]
        public virtual unsafe File Accept(File extFile, string name)
        {
            // Converts name into a Java string local reference, which the finally block releases
            // even if the call throws.
            IntPtr native_name = JNIEnv.NewString (name);
            try {
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue [2];
                __args[0] = new Java.Interop.JniArgumentValue (extFile == null ? IntPtr.Zero : extFile.Handle);
                __args[1] = new Java.Interop.JniArgumentValue (native_name);
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("accept.(Ljava/io/File;Ljava/lang/String;)Ljava/io/File;", this, __args);
                // TransferLocalRef hands the returned reference to the wrapper, so no separate
                // delete is needed.
                return GetObject<File>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef (native_name);
                // Keeps extFile alive until the Java call has returned, so its handle cannot be
                // released while Java still uses it.
                GC.KeepAlive (extFile);
            }
        }

        static Delegate GetDelete_Ljava_lang_String_Handler()
        {
            if (cb_delete_Ljava_lang_String_ == null)
                cb_delete_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new Action<IntPtr, IntPtr, IntPtr>(n_Delete_Ljava_lang_String_));
            return cb_delete_Ljava_lang_String_;
        }

        /// <summary>
        /// Java calls to delete arrive here. The string is copied into a managed string before
        /// Delete is called.
        /// </summary>
        static void n_Delete_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_name)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string name = JNIEnv.GetString(native_name, JniHandleOwnership.DoNotTransfer);
            __this.Delete (name);
        }

        [Register("delete", "(Ljava/lang/String;)V", "GetDelete_Ljava_lang_String_Handler")]
        public virtual unsafe void Delete(string name)
        {
            // Delete, Exists and Get all use the same pattern: create a Java string, call the
            // method, delete the reference in finally.
            IntPtr native_name = JNIEnv.NewString (name);
            try {
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue [1];
                __args[0] = new Java.Interop.JniArgumentValue (native_name);
                _members.InstanceMethods.InvokeVirtualVoidMethod ("delete.(Ljava/lang/String;)V", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_name);
            }
        }

        static Delegate GetExists_Ljava_lang_String_Handler()
        {
            if (cb_exists_Ljava_lang_String_ == null)
                cb_exists_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new Func<IntPtr, IntPtr, IntPtr, bool>(n_Exists_Ljava_lang_String_));
            return cb_exists_Ljava_lang_String_;
        }

        /// <summary>
        /// Turns the Java arguments into managed values and returns the result of the virtual
        /// Exists, so a C# override's answer goes back to Java.
        /// </summary>
        static bool n_Exists_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_name)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string name = JNIEnv.GetString(native_name, JniHandleOwnership.DoNotTransfer);
            return __this.Exists (name);
        }

        [Register("exists", "(Ljava/lang/String;)Z", "GetExists_Ljava_lang_String_Handler")]
        public virtual unsafe bool Exists(string name)
        {
            IntPtr native_name = JNIEnv.NewString (name);
            try {
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue [1];
                __args[0] = new Java.Interop.JniArgumentValue (native_name);
                // The boolean comes back directly, so the only reference to free is the argument
                // string.
                return _members.InstanceMethods.InvokeVirtualBooleanMethod ("exists.(Ljava/lang/String;)Z", this, __args);
            } finally {
                JNIEnv.DeleteLocalRef (native_name);
            }
        }

        static Delegate GetGet_Ljava_lang_String_Handler()
        {
            if (cb_get_Ljava_lang_String_ == null)
                cb_get_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate(new Func<IntPtr, IntPtr, IntPtr, IntPtr>(n_Get_Ljava_lang_String_));
            return cb_get_Ljava_lang_String_;
        }

        static IntPtr n_Get_Ljava_lang_String_(IntPtr jnienv, IntPtr native__this, IntPtr native_name)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            string name = JNIEnv.GetString(native_name, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle( __this.Get (name));
        }

        [Register("get", "(Ljava/lang/String;)Ljava/io/File;", "GetGet_Ljava_lang_String_Handler")]
        public virtual unsafe File Get(string name)
        {
            IntPtr native_name = JNIEnv.NewString (name);
            try {
                Java.Interop.JniArgumentValue* __args = stackalloc Java.Interop.JniArgumentValue [1];
                __args[0] = new Java.Interop.JniArgumentValue (native_name);
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("get.(Ljava/lang/String;)Ljava/io/File;", this, __args);
                // The reference to the returned File is owned by its wrapper. The argument string
                // is still deleted in finally.
                return GetObject<File>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            } finally {
                JNIEnv.DeleteLocalRef (native_name);
            }
        }

        static Delegate GetJournalHandler()
        {
            if (cb_journal == null)
                cb_journal = JNINativeWrapper.CreateDelegate(new Func<IntPtr, IntPtr, IntPtr>(n_Journal));
            return cb_journal;
        }

        /// <summary>
        /// Calls the virtual Journal on the wrapper for native__this. It then converts the File
        /// that comes back into a local reference for Java.
        /// </summary>
        static IntPtr n_Journal(IntPtr jnienv, IntPtr native__this)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            return JNIEnv.ToLocalJniHandle( __this.Journal ());
        }

        [Register("journal", "()Ljava/io/File;", "GetJournalHandler")]
        public virtual unsafe File Journal()
        {
            // No arguments are sent, so null is passed instead of an argument array, and no
            // cleanup block is needed.
            var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod ("journal.()Ljava/io/File;", this, null);
            return GetObject<File>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
        }

        static Delegate GetPrepareHandler()
        {
            if (cb_prepare == null)
                cb_prepare = JNINativeWrapper.CreateDelegate(new Action<IntPtr, IntPtr>(n_Prepare));
            return cb_prepare;
        }

        static void n_Prepare(IntPtr jnienv, IntPtr native__this)
        {
            var __this = GetObject<SimpleFileManager>(jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            __this.Prepare ();
        }

        [Register("prepare", "()V", "GetPrepareHandler")]
        public virtual unsafe void Prepare()
        {
            // Like Journal, this takes no arguments. It returns nothing, so there is no reference
            // to take ownership of.
            _members.InstanceMethods.InvokeVirtualVoidMethod ("prepare.()V", this, null);
        }

        /// <summary>
        /// Gives the Java class reference held by _members, so other code can get at the class
        /// without looking it up by name.
        /// </summary>
        internal static new IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        public override Java.Interop.JniPeerMembers JniPeerMembers {
            get {
                return _members;
            }
        }

        /// <summary>
        /// ThresholdClass and ThresholdType tell the runtime which Java class and managed type this
        /// wrapper exactly represents. The runtime can then tell a subclass instance from a direct
        /// SimpleFileManager when it dispatches calls.
        /// </summary>
        protected override IntPtr ThresholdClass {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        protected override global::System.Type ThresholdType {
            get {
                return _members.ManagedPeerType;
            }
        }

        /// <summary>
        /// Ties the Java class name to this managed type. Every constructor and method call above
        /// looks up its JNI members through this one shared instance.
        /// </summary>
        internal static readonly Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/lanrilin/cache/SimpleFileManager", typeof (SimpleFileManager));
    }
}
