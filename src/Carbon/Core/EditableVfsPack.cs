/*
 * Abstract base for a virtual-file-system pack that declares only abstract queries on VFS paths,
 * such as directory and file tests, trust, length, object info, sub-views, listing, and opening
 * streams or text readers. Each is left to subclasses, and it holds no state of its own.
 */
using System.Collections.Generic;
using System.IO;

namespace Carbon.Core
{
    public abstract class EditableVfsPack : IVfsView
    {
        public abstract bool GetIsDirectory(Path<VfsPathSystem> objectPath);

        public abstract bool GetIsFile(Path<VfsPathSystem> objectPath);

        public abstract bool GetIsTrusted(Path<VfsPathSystem> objectPath);

        public abstract long GetLength(Path<VfsPathSystem> filePath);

        public abstract VfsObjectInfo GetObjectInfo(Path<VfsPathSystem> objectPath);

        public abstract IVfsView GetView(Path<VfsPathSystem> dirPath);

        public abstract IEnumerable<string> List(Path<VfsPathSystem> dirPath);

        public abstract IEnumerable<Path<VfsPathSystem>> ListAll();
        
        public abstract Stream OpenStream(Path<VfsPathSystem> filePath);

        public abstract TextReader OpenText(Path<VfsPathSystem> filePath);
    }
}
