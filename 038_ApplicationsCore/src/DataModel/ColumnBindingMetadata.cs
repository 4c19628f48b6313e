using System;
using System.Runtime.CompilerServices;

namespace Applications.Core.DataModel
{
  /// <summary>
  /// Represents a column displayed and data bound to a view.
  /// </summary>
  public abstract class ColumnBindingMetadata : ObservableObject, IColumnBindingMetadata
  {
    #region Fields

    //************************************************************************
    /// <summary>
    /// Field for the Id property.
    /// </summary>
    //************************************************************************
    private string id;

    //************************************************************************
    /// <summary>
    /// Field for the Name property.
    /// </summary>
    //************************************************************************
    private string name;

    //************************************************************************
    /// <summary>
    /// Field for the DisplayOrder property.
    /// </summary>
    //************************************************************************
    private int displayOrder;

    //************************************************************************
    /// <summary>
    /// Field for the ContentType property.
    /// </summary>
    //************************************************************************
    private Type contentType;

    //************************************************************************
    /// <summary>
    /// Field for the IsReadOnly property.
    /// </summary>
    //************************************************************************
    private bool isReadOnly;

    //************************************************************************
    /// <summary>
    /// Field for the BindablePropertyName property.
    /// </summary>
    //************************************************************************
    private string sourcePropertyName;
    #endregion Fields

    #region Properties

    //************************************************************************
    /// <summary>
    /// Gets the unique identifier for the column within the corresponding view.
    /// </summary>
    //************************************************************************
    public string Id
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.id;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private set
      {
        this.id = value;
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the friendly name of the column  this should be the header for the
    /// column.
    /// </summary>
    //************************************************************************
    public string Name
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.name;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Name, DisplayOrder and IsReadOnly raise change notification because views may edit them
        // after the column is created.
        this.SetPropertyValue(ref this.name, value, true, nameof(ColumnBindingMetadata.Name));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the display order of this column within the corresponding
    /// view. [ordinal]
    /// </summary>
    //************************************************************************
    public int DisplayOrder
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.displayOrder;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Nothing checks DisplayOrder for range or for duplicates across columns.
        this.SetPropertyValue(ref this.displayOrder, value, true, nameof(ColumnBindingMetadata.DisplayOrder));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the expected type of the content of this column.
    /// </summary>
    //************************************************************************
    public Type ContentType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.contentType;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private set
      {
        this.contentType = value;
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets a value indicating whether the column is read-only.
    /// </summary>
    //************************************************************************
    public bool IsReadOnly
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.isReadOnly;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        this.SetPropertyValue(ref this.isReadOnly, value, true, nameof(ColumnBindingMetadata.IsReadOnly));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the property name on the source object for binding. [optional]
    /// </summary>
    //************************************************************************
    public string BindablePropertyName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.sourcePropertyName;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private set
      {
        this.sourcePropertyName = value;
      }
    }
    #endregion Properties

    #region Constructors

    //************************************************************************
    /// <summary>
    /// The standard constructor.
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected ColumnBindingMetadata(string id, string bindablePropertyName, Type contentType)
    {
      // Columns start read-only, which differs from the bool default of false. The backing field
      // is set directly so that no change notification is raised while the object is being built.
      this.isReadOnly = true;

      // Id, BindablePropertyName and ContentType have private setters with no change notification,
      // so their values are fixed once the column is constructed.
      this.Id = id;
      this.BindablePropertyName = bindablePropertyName;
      // A null content type is stored as given; nothing here checks it.
      this.ContentType = contentType;
    }
    #endregion Constructors
  }
}
