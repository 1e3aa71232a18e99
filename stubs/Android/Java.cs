// Stands in for the Android platform: the Java.* types that the app's Android code calls, without a Java runtime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// Both arguments are ignored here and no Java object is bound; in Xamarin.Android this
        /// constructor wraps the given JNI reference.
        /// </summary>
        public Object(IntPtr javaReference, JniHandleOwnership transfer) { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(int value) => new Boxed(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator int?(Object value) => (int?)(value as Boxed)?.Value;
    }

    class Boxed : Object
    {
        public Boxed(object value) { Value = value; }

        public object Value { get; }

        public override string ToString() => Value.ToString();
    }

    public interface ICharSequence
    {
        int Length();
        ICharSequence SubSequence(int start, int end);
    }

    public class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value) { _value = value ?? ""; }
        public String(ICharSequence value) : this(value?.ToString()) { }

        public int Length() => _value.Length;
        public ICharSequence SubSequence(int start, int end) => new String(_value.Substring(start, end - start));
        public override string ToString() => _value;
        public static explicit operator string(String value) => value?._value;
    }

    public class StringBuilder : Object
    {
        readonly System.Text.StringBuilder _builder;

        public StringBuilder(ICharSequence value) { _builder = new System.Text.StringBuilder(value?.ToString()); }

        public StringBuilder Replace(int start, int end, string value)
        {
            _builder.Remove(start, end - start).Insert(start, value);
            return this;
        }

        public StringBuilder Insert(int offset, ICharSequence value)
        {
            _builder.Insert(offset, value?.ToString());
            return this;
        }

        public override string ToString() => _builder.ToString();
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;

        public Runnable(Action action) { _action = action; }

        public void Run() => _action?.Invoke();
    }

    public class Runtime : Object
    {
        static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime() => _runtime;

        /// <summary>
        /// This is the .NET GC's total available memory, not the Java heap limit that Android
        /// reports.
        /// </summary>
        public long MaxMemory() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Unlike java.io.File, the path is made absolute at once, so Path and AbsolutePath both
        /// give the full path.
        /// </summary>
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child)) { }

        public string AbsolutePath { get; }
        public string Path => AbsolutePath;

        /// <summary>
        /// Only files are deleted here, so a directory gives false; java.io.File also deletes an
        /// empty directory.
        /// </summary>
        public bool Delete()
        {
            if (!System.IO.File.Exists(AbsolutePath))
                return false;
            System.IO.File.Delete(AbsolutePath);
            return true;
        }
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        readonly string _spec;

        public URL(string spec) { _spec = new Uri(spec).ToString(); }

        public override string ToString() => _spec;
    }
}

namespace Java.Util
{
    public interface IEnumeration
    {
        bool HasMoreElements { get; }
        Java.Lang.Object NextElement();
    }

    public class ArrayList : Java.Lang.Object, IEnumerable
    {
        readonly List<Java.Lang.Object> _items = new List<Java.Lang.Object>();

        public bool Add(Java.Lang.Object item)
        {
            _items.Add(item);
            return true;
        }

        public int Size() => _items.Count;

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public static class Collections
    {
        public static ArrayList List(IEnumeration enumeration)
        {
            var list = new ArrayList();
            while (enumeration.HasMoreElements)
                list.Add(enumeration.NextElement());
            return list;
        }
    }
}

namespace Java.Util.Zip
{
    public class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }

        public string Name { get; }
        public bool IsDirectory => Name.EndsWith("/");
    }

    /// <summary>Writes a zip archive to the stream it is given.</summary>
    public class ZipOutputStream : Java.Lang.Object
    {
        readonly ZipArchive _archive;
        readonly HashSet<string> _names = new HashSet<string>();
        Stream _entry;

        public ZipOutputStream(Stream output) { _archive = new ZipArchive(output, ZipArchiveMode.Create, true); }

        public void PutNextEntry(ZipEntry entry)
        {
            CloseEntry();
            if (!_names.Add(entry.Name))
                throw new IOException("duplicate entry: " + entry.Name);
            _entry = _archive.CreateEntry(entry.Name).Open();
        }

        /// <summary>
        /// With no entry open this throws NullReferenceException, where Java's ZipOutputStream
        /// throws a ZipException.
        /// </summary>
        public void Write(byte[] buffer) => _entry.Write(buffer, 0, buffer.Length);

        public void CloseEntry()
        {
            _entry?.Dispose();
            _entry = null;
        }

        public void Finish()
        {
            CloseEntry();
            _archive.Dispose();
        }

        /// <summary>
        /// The given stream stays open here because the archive was made with leaveOpen; Java's
        /// Close also closes the underlying stream.
        /// </summary>
        public void Close() => Finish();
    }

    /// <summary>Reads the zip archive at a path.</summary>
    public class ZipFile : Java.Lang.Object
    {
        readonly ZipArchive _archive;

        public ZipFile(string name) { _archive = System.IO.Compression.ZipFile.OpenRead(name); }

        public IEnumeration Entries() => new Entries(_archive.Entries.GetEnumerator());

        public Stream GetInputStream(ZipEntry entry) => _archive.GetEntry(entry.Name).Open();

        public void Close() => _archive.Dispose();
    }

    class Entries : IEnumeration
    {
        readonly IEnumerator<ZipArchiveEntry> _entries;

        public Entries(IEnumerator<ZipArchiveEntry> entries) { _entries = entries; HasMoreElements = _entries.MoveNext(); }

        public bool HasMoreElements { get; private set; }

        public Java.Lang.Object NextElement()
        {
            var entry = new ZipEntry(_entries.Current.FullName);
            HasMoreElements = _entries.MoveNext();
            return entry;
        }
    }
}

namespace System.Linq
{
    public static class Extensions
    {
        public static IEnumerable<Java.Lang.Object> ToEnumerable(this Java.Util.ArrayList list) => list.Cast<Java.Lang.Object>();
    }
}
