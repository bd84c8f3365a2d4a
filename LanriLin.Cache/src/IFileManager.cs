/*
 * Gives C# a typed view of the Java interface com/lanrilin/cache/FileManager. Each member is tied
 * to its Java method by name and JNI signature. For example,
 * "(Ljava/io/File;Ljava/lang/String;)Ljava/io/File;" means accept takes a File and a String and
 * returns a File, and "()V" means prepare takes nothing and returns nothing. The last Register
 * argument names the handler that routes calls coming from Java into managed code.
 */
using System;
using Android.Runtime;
using Java.IO;

namespace LanriLin.Cache
{
    [Register("com/lanrilin/cache/FileManager", "", "LanriLin.Cache.IFileManagerInvoker")]
    public interface IFileManager : IJavaObject, IDisposable
    {

        [Register("accept", "(Ljava/io/File;Ljava/lang/String;)Ljava/io/File;", "GetAccept_Ljava_io_File_Ljava_lang_String_Handler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        File Accept(File extFile, string name);

        [Register("delete", "(Ljava/lang/String;)V", "GetDelete_Ljava_lang_String_Handler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        void Delete(string name);

        [Register("exists", "(Ljava/lang/String;)Z", "GetExists_Ljava_lang_String_Handler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        bool Exists(string name);

        [Register("get", "(Ljava/lang/String;)Ljava/io/File;", "GetGet_Ljava_lang_String_Handler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        File Get(string name);

        [Register("journal", "()Ljava/io/File;", "GetJournalHandler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        File Journal();

        [Register("prepare", "()V", "GetPrepareHandler:LanriLin.Cache.IFileManagerInvoker, BriraLia")]
        void Prepare();

    }
}
