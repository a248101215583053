/*
 * YamlDotNet type converters that read and write float, double, decimal and int values, nullable
 * or not, with invariant-culture formatting, plus builder helpers that register all four. On read,
 * each converter consumes one scalar, parses it in invariant culture, retries with commas turned
 * into dots, and otherwise falls back to null for a nullable target or zero for a plain one. On
 * write, null becomes an empty plain scalar and other values are formatted in invariant culture.
 * This lets a file written under one locale read back the same under another.
 */
using System;
using System.Globalization;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;

namespace LoTRStuff.YAML.Utils;

/// <summary>
/// Handles both float and float?, and the requested type decides whether empty or unparseable input
/// gives null or 0f.
/// </summary>
public class InvariantFloatConverter : IYamlTypeConverter
{
  public bool Accepts(Type type)
  {
    return type == typeof(float) || type == typeof(float?);
  }

  public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
  {
    // Consume throws if the next event is not a scalar, so a sequence or mapping in a float field
    // fails here instead of reaching the fallback.
    var scalar = parser.Consume<YamlDotNet.Core.Events.Scalar>();
    if (string.IsNullOrEmpty(scalar.Value))
      return type == typeof(float?) ? null : 0f;
    // NumberStyles.Float accepts a sign, a dot decimal and an exponent, so "1.5" and "2e3" parse
    // here, but "1,5" fails because thousands separators are not allowed.
    if (float.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
      return result;
    // Example: "1,5" becomes "1.5" and reads as 1.5, while "1,234.5" becomes "1.234.5", fails
    // again and drops to the default.
    var normalized = scalar.Value.Replace(',', '.');
    if (float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
      return result;
    return type == typeof(float?) ? null : 0f;
  }

  public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
  {
    if (value == null)
    {
      // An empty plain scalar reads back through the empty-string check as null for a nullable
      // field.
      emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, "", YamlDotNet.Core.ScalarStyle.Plain, true, false));
      return;
    }
    var floatValue = (float)value;
    // Invariant culture always uses a dot, so 2.5f is written as 2.5 whatever the machine's
    // locale.
    var formatted = floatValue.ToString(CultureInfo.InvariantCulture);
    emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, formatted, YamlDotNet.Core.ScalarStyle.Plain, true, false));
  }
}

/// <summary>
/// Applies the float converter's read and write rules to double and double?.
/// </summary>
public class InvariantDoubleConverter : IYamlTypeConverter
{
  public bool Accepts(Type type)
  {
    return type == typeof(double) || type == typeof(double?);
  }

  public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
  {
    var scalar = parser.Consume<YamlDotNet.Core.Events.Scalar>();
    if (string.IsNullOrEmpty(scalar.Value))
      return type == typeof(double?) ? null : 0.0;
    if (double.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
      return result;
    var normalized = scalar.Value.Replace(',', '.');
    if (double.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
      return result;
    return type == typeof(double?) ? null : 0.0;
  }

  public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
  {
    if (value == null)
    {
      emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, "", YamlDotNet.Core.ScalarStyle.Plain, true, false));
      return;
    }
    var doubleValue = (double)value;
    var formatted = doubleValue.ToString(CultureInfo.InvariantCulture);
    emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, formatted, YamlDotNet.Core.ScalarStyle.Plain, true, false));
  }
}

/// <summary>
/// Applies the float converter's read and write rules to decimal and decimal?.
/// </summary>
public class InvariantDecimalConverter : IYamlTypeConverter
{
  public bool Accepts(Type type)
  {
    return type == typeof(decimal) || type == typeof(decimal?);
  }

  public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
  {
    var scalar = parser.Consume<YamlDotNet.Core.Events.Scalar>();
    if (string.IsNullOrEmpty(scalar.Value))
      return type == typeof(decimal?) ? null : 0m;
    // NumberStyles.Float includes exponents, so "1e2" reads as 100m.
    if (decimal.TryParse(scalar.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
      return result;
    var normalized = scalar.Value.Replace(',', '.');
    if (decimal.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
      return result;
    return type == typeof(decimal?) ? null : 0m;
  }

  public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
  {
    if (value == null)
    {
      emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, "", YamlDotNet.Core.ScalarStyle.Plain, true, false));
      return;
    }
    var decimalValue = (decimal)value;
    var formatted = decimalValue.ToString(CultureInfo.InvariantCulture);
    emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, formatted, YamlDotNet.Core.ScalarStyle.Plain, true, false));
  }
}

/// <summary>
/// Reads whole numbers directly and truncates decimal text rather than rejecting it.
/// </summary>
public class InvariantIntConverter : IYamlTypeConverter
{
  public bool Accepts(Type type)
  {
    return type == typeof(int) || type == typeof(int?);
  }

  public object? ReadYaml(IParser parser, Type type, ObjectDeserializer rootDeserializer)
  {
    var scalar = parser.Consume<YamlDotNet.Core.Events.Scalar>();
    if (string.IsNullOrEmpty(scalar.Value))
      return type == typeof(int?) ? null : 0;
    // NumberStyles.Integer allows only a sign and surrounding whitespace, so "3.7" fails here and
    // reaches the float fallback.
    if (int.TryParse(scalar.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result))
      return result;
    // The fallback parses as float and casts, truncating toward zero: "3.7" gives 3, and "-2,9"
    // becomes "-2.9" and gives -2.
    if (float.TryParse(scalar.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var floatVal))
      return (int)floatVal;
    return type == typeof(int?) ? null : 0;
  }

  public void WriteYaml(IEmitter emitter, object? value, Type type, ObjectSerializer serializer)
  {
    if (value == null)
    {
      emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, "", YamlDotNet.Core.ScalarStyle.Plain, true, false));
      return;
    }
    // A boxed int? that holds a value is boxed as int, so this unbox works for both accepted
    // types.
    var intValue = (int)value;
    var formatted = intValue.ToString(CultureInfo.InvariantCulture);
    emitter.Emit(new YamlDotNet.Core.Events.Scalar(null, null, formatted, YamlDotNet.Core.ScalarStyle.Plain, true, false));
  }
}

/// <summary>
/// Both builders register the same four converters, so files written by the serializer read back
/// with the same number rules.
/// </summary>
public static class YamlHelper
{
  public static SerializerBuilder CreateSerializerBuilder()
  {
    return new SerializerBuilder()
      .WithTypeConverter(new InvariantFloatConverter())
      .WithTypeConverter(new InvariantDoubleConverter())
      .WithTypeConverter(new InvariantDecimalConverter())
      .WithTypeConverter(new InvariantIntConverter());
  }

  public static DeserializerBuilder CreateDeserializerBuilder()
  {
    return new DeserializerBuilder()
      .WithTypeConverter(new InvariantFloatConverter())
      .WithTypeConverter(new InvariantDoubleConverter())
      .WithTypeConverter(new InvariantDecimalConverter())
      .WithTypeConverter(new InvariantIntConverter());
  }
}
