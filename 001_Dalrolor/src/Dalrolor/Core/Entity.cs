namespace Dalrolor.Core {
    public enum EntityEnumeration {
        /// <summary>
        /// Shallow covers the entity only; Deep also covers entities below it.
        /// </summary>
        Shallow = 0,
        Deep = 1
    }

    public enum EntityFreeOptions {
        Shallow = 0,
        Deep = 1
    }
}
