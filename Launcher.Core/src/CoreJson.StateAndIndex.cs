/*
 * Supplies the metadata and write routines that System.Text.Json uses to read and write the
 * launcher's state object, the local file index wrapper and its per-file entries. Each
 * property-init method builds the list of properties that the serializer binds when reading. Each
 * serialize handler writes the same members straight to a Utf8JsonWriter in the same order. The
 * Data, Entry and Manifest accessors resolve type info through Options on first use and cache it
 * in a backing field. For the index, Data hands its Files dictionary to a dictionary handler, and
 * each entry in it is written as an object with size, modification ticks and checksum.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Launcher.Core;

internal sealed partial class CoreJson : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Builds the ten property descriptors for LauncherState, in the order the handler below writes
    /// them. Each descriptor pairs a static getter and setter lambda with the CLR property name, so
    /// reading and writing go through typed delegates. Only the last descriptor is excluded from
    /// JSON; the other nine are both read and written.
    /// </summary>
    private static JsonPropertyInfo[] LauncherStatePropInit(JsonSerializerOptions options)
    {
        // The array length must equal the number of slots filled below. Adding a property means
        // growing this count, filling the new slot, and adding a matching write in
        // LauncherStateSerializeHandler.
        var properties = new JsonPropertyInfo[10];
        // NumberHandling left at default defers to the options, so with default options this long
        // must arrive as a JSON number and a quoted value fails to read.
        var info0 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).LastSerial,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).LastSerial = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LastSerial",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("LastSerial", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Int64), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // JsonPropertyName is null, so the JSON name comes from PropertyName passed through the
        // options' naming policy; with a camel-case policy, "LastSerial" is read and written as
        // "lastSerial".
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        var info1 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).PendingSerial,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).PendingSerial = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "PendingSerial",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("PendingSerial", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Int64), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).Version,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).Version = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Version",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        // Marks Version as non-nullable on get and set; the serializer enforces this only when the
        // options have RespectNullableAnnotations turned on, in which case a JSON null for this
        // member fails instead of being stored.
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;
        var info3 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).GameExe,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).GameExe = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "GameExe",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("GameExe", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;
        var info4 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).UiLanguage,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).UiLanguage = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "UiLanguage",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("UiLanguage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
        properties[4].IsGetNullable = false;
        properties[4].IsSetNullable = false;
        // Booleans carry no nullability flags because a bool can never hold null.
        var info5 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).ShortcutDone,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).ShortcutDone = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShortcutDone",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("ShortcutDone", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
        var info6 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).Client64,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).Client64 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Client64",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("Client64", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
        var info7 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).ClientExe,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).ClientExe = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ClientExe",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("ClientExe", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
        properties[7].IsGetNullable = false;
        properties[7].IsSetNullable = false;
        var info8 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LauncherState)obj).LastPlayedExe,
            Setter = static (obj, value) => ((global::Launcher.Core.LauncherState)obj).LastPlayedExe = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LastPlayedExe",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("LastPlayedExe", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info8);
        properties[8].IsGetNullable = false;
        properties[8].IsSetNullable = false;
        // InstalledComplete has no getter or setter and IgnoreCondition.Always, so it is never
        // written, and a JSON member with its name is skipped when reading. The property's value
        // therefore depends only on LauncherState itself and does not survive a save and load.
        var info9 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LauncherState),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "InstalledComplete",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LauncherState).GetProperty("InstalledComplete", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Boolean), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        // The slot is still filled for the ignored property, so the array holds no null entries.
        properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info9);
        return properties;
    }

    /// <summary>
    /// Writes a LauncherState directly without going through the property list. The member order
    /// and set must stay in step with LauncherStatePropInit, or saved files would stop matching
    /// what the reader binds.
    /// </summary>
    private void LauncherStateSerializeHandler(Utf8JsonWriter writer, global::Launcher.Core.LauncherState value)
    {
        // A null state is written as JSON null rather than as an empty object, so reading it back
        // yields null.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // Numbers are written unconditionally, so default values still appear: a fresh state with
        // LastSerial 0 and PendingSerial 0 writes both members as 0.
        writer.WriteNumber(PropName_lastSerial, value.LastSerial);
        writer.WriteNumber(PropName_pendingSerial, value.PendingSerial);
        // The getter is read once into a local, and the member is written only when the value is
        // not null. A null Version is left out entirely rather than written as null.
        string valueVersion = value.Version;
        if (valueVersion != null)
        {
            writer.WriteString(PropName_version, valueVersion);
        }

        string valueGameExe = value.GameExe;
        if (valueGameExe != null)
        {
            writer.WriteString(PropName_gameExe, valueGameExe);
        }

        string valueUiLanguage = value.UiLanguage;
        if (valueUiLanguage != null)
        {
            writer.WriteString(PropName_uiLanguage, valueUiLanguage);
        }

        // Both flags are always written, including false.
        writer.WriteBoolean(PropName_shortcutDone, value.ShortcutDone);
        writer.WriteBoolean(PropName_client64, value.Client64);
        // ClientExe and LastPlayedExe follow the same rule: a null value drops the member. Reading
        // such a file leaves the property at whatever the object's creator set.
        string valueClientExe = value.ClientExe;
        if (valueClientExe != null)
        {
            writer.WriteString(PropName_clientExe, valueClientExe);
        }

        string valueLastPlayedExe = value.LastPlayedExe;
        if (valueLastPlayedExe != null)
        {
            writer.WriteString(PropName_lastPlayedExe, valueLastPlayedExe);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// The first access asks Options for the type info and caches it in _Data, and later accesses
    /// return the cached instance. The cast relies on the options returning the generic
    /// JsonTypeInfo for LocalIndex.Data.
    /// </summary>
    public JsonTypeInfo<global::Launcher.Core.LocalIndex.Data> Data
    {
        get => _Data ?? (_Data = (JsonTypeInfo<global::Launcher.Core.LocalIndex.Data>)Options.GetTypeInfo(typeof(global::Launcher.Core.LocalIndex.Data)));
    }

    /// <summary>
    /// Builds type info for the index wrapper. When the options register a custom converter for
    /// this type, that converter's type info is used instead, and the property list and handler
    /// here are not applied.
    /// </summary>
    private JsonTypeInfo<global::Launcher.Core.LocalIndex.Data> Create_Data(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.LocalIndex.Data>(options, out JsonTypeInfo<global::Launcher.Core.LocalIndex.Data> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::Launcher.Core.LocalIndex.Data>
            {
                // Reading creates the object through its parameterless constructor and then
                // assigns each matched property, so members missing from the JSON keep their
                // constructor values.
                ObjectCreator = static () => new global::Launcher.Core.LocalIndex.Data(),
                PropertyMetadataInitializer = _ => DataPropInit(options),
                ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Data).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = DataSerializeHandler
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // A null NumberHandling makes the type inherit number handling from the options
            // instead of overriding it.
            jsonTypeInfo.NumberHandling = null;
        }
        // Set on both branches so the resulting type info records this context as its source,
        // including when a runtime converter supplied it.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Describes the single Files property, a dictionary keyed by string with LocalIndex.Entry
    /// values.
    /// </summary>
    private static JsonPropertyInfo[] DataPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[1];
        var info0 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::Launcher.Core.LocalIndex.Entry>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LocalIndex.Data),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LocalIndex.Data)obj).Files,
            Setter = static (obj, value) => ((global::Launcher.Core.LocalIndex.Data)obj).Files = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Files",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Data).GetProperty("Files", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Collections.Generic.Dictionary<global::System.String, global::Launcher.Core.LocalIndex.Entry>), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Files is flagged non-nullable, which matters only when nullable annotations are enforced
        // by the options; then a JSON null for files is rejected when reading.
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Writes the index wrapper as an object whose only possible member is the file dictionary.
    /// </summary>
    private void DataSerializeHandler(Utf8JsonWriter writer, global::Launcher.Core.LocalIndex.Data value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // When Files is null, the member is omitted and the wrapper is written as an empty object;
        // reading that back leaves Files at the constructor's value.
        global::System.Collections.Generic.Dictionary<string, global::Launcher.Core.LocalIndex.Entry> valueFiles = value.Files;
        if (valueFiles != null)
        {
            // The property name is written first, then DictionaryStringEntrySerializeHandler
            // writes the dictionary value itself. These two calls must stay in this order, or the
            // writer would be left without a value for the name.
            writer.WritePropertyName(PropName_files);
            DictionaryStringEntrySerializeHandler(writer, valueFiles);
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Same lazy pattern as Data: resolved once through Options and kept in _Entry.
    /// </summary>
    public JsonTypeInfo<global::Launcher.Core.LocalIndex.Entry> Entry
    {
        get => _Entry ?? (_Entry = (JsonTypeInfo<global::Launcher.Core.LocalIndex.Entry>)Options.GetTypeInfo(typeof(global::Launcher.Core.LocalIndex.Entry)));
    }

    private JsonTypeInfo<global::Launcher.Core.LocalIndex.Entry> Create_Entry(JsonSerializerOptions options)
    {
        // Mirrors Create_Data. A custom converter registered for Entry takes precedence, and
        // otherwise the object is created empty and filled from EntryPropInit.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Launcher.Core.LocalIndex.Entry>(options, out JsonTypeInfo<global::Launcher.Core.LocalIndex.Entry> jsonTypeInfo))
        {
            var objectInfo = new JsonObjectInfoValues<global::Launcher.Core.LocalIndex.Entry>
            {
                ObjectCreator = static () => new global::Launcher.Core.LocalIndex.Entry(),
                PropertyMetadataInitializer = _ => EntryPropInit(options),
                ConstructorAttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Entry).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                SerializeHandler = EntrySerializeHandler
            };
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // Entry inherits number handling from the options, so Size and MtimeTicks follow
            // whatever number rules the options set.
            jsonTypeInfo.NumberHandling = null;
        }
        // Records this context as the resolver that produced the type info.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds the three property descriptors for a file entry, in the same order that
    /// EntrySerializeHandler writes them.
    /// </summary>
    private static JsonPropertyInfo[] EntryPropInit(JsonSerializerOptions options)
    {
        // Three slots, one per descriptor below; growing Entry means changing this count and the
        // handler together.
        var properties = new JsonPropertyInfo[3];
        var info0 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LocalIndex.Entry),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LocalIndex.Entry)obj).Size,
            Setter = static (obj, value) => ((global::Launcher.Core.LocalIndex.Entry)obj).Size = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Size",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Entry).GetProperty("Size", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Int64), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        // MtimeTicks is kept as a raw long, so the value is stored and compared as a plain integer
        // with no date formatting applied.
        var info1 = new JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LocalIndex.Entry),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LocalIndex.Entry)obj).MtimeTicks,
            Setter = static (obj, value) => ((global::Launcher.Core.LocalIndex.Entry)obj).MtimeTicks = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MtimeTicks",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Entry).GetProperty("MtimeTicks", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Int64), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        // The checksum is held as a string and written as-is; nothing here checks its length or
        // characters.
        var info2 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Launcher.Core.LocalIndex.Entry),
            Converter = null,
            Getter = static obj => ((global::Launcher.Core.LocalIndex.Entry)obj).Sha256,
            Setter = static (obj, value) => ((global::Launcher.Core.LocalIndex.Entry)obj).Sha256 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Sha256",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Launcher.Core.LocalIndex.Entry).GetProperty("Sha256", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), modifiers: null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        // Sha256 is flagged non-nullable on both sides, which the serializer enforces only when
        // the options respect nullable annotations.
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;
        return properties;
    }

    /// <summary>
    /// Writes one file entry as an object; a null entry, such as a null dictionary value, becomes
    /// JSON null.
    /// </summary>
    private void EntrySerializeHandler(Utf8JsonWriter writer, global::Launcher.Core.LocalIndex.Entry value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        // Size and MtimeTicks are always written. For example, an entry with Size 1024, MtimeTicks
        // 0 and a null Sha256 writes both numbers, including the 0, and leaves out the checksum
        // member.
        writer.WriteNumber(PropName_size, value.Size);
        writer.WriteNumber(PropName_mtimeTicks, value.MtimeTicks);
        // A null checksum is skipped rather than written as null. An entry read from such an
        // object keeps the Sha256 value its constructor gave it.
        string valueSha256 = value.Sha256;
        if (valueSha256 != null)
        {
            writer.WriteString(PropName_sha256, valueSha256);
        }

        writer.WriteEndObject();
    }

    /// <summary>
    /// Resolves Manifest type info through Options on first access and caches it in _Manifest, the
    /// same pattern as Data and Entry.
    /// </summary>
    public JsonTypeInfo<global::Launcher.Core.Manifest> Manifest
    {
        get => _Manifest ?? (_Manifest = (JsonTypeInfo<global::Launcher.Core.Manifest>)Options.GetTypeInfo(typeof(global::Launcher.Core.Manifest)));
    }
}
