namespace Configuration {
    public enum EditType {
        Ignore,
        TryAdd,
        Replace,
        Append,
        Delete
    }
}
