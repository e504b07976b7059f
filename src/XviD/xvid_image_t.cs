namespace XviD
{
  /// <summary>
  /// Encapsulate the C-based mess that is unsafe XviD
  /// </summary>
  public struct xvid_image_t
  {
    /// <summary>
    /// Field order and types must match the native layout, since the struct is marshalled by
    /// position.
    /// </summary>
    public int csp;
    /// <summary>
    /// Planes pair with strides by number; plane1 uses stride1.
    /// </summary>
    public System.IntPtr plane1;
    public System.IntPtr plane2;
    public System.IntPtr plane3;
    public System.IntPtr plane4;
    public int stride1;
    public int stride2;
    public int stride3;
    public int stride4;
  };
}
