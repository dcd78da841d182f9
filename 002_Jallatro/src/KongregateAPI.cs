/*
 * Turns a store product record from the web game portal, received as a string-to-object
 * dictionary, into a typed KongregateProduct through a TypeConverter. ToDictionary flattens a
 * product back into string pairs. The converter is attached to the product class by attribute, so
 * conversion through TypeDescriptor picks it up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

public class KongregateProductTypeConverter : TypeConverter
{
    public KongregateProductTypeConverter()
    {
    }
 
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(Dictionary<string, object>))
        {
            return true;
        }
        return base.CanConvertFrom(context, sourceType);
    }      
 
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(Dictionary<string, object>))
        {
            return true;
        }
        return base.CanConvertTo(context, destinationType);
    }
 
    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
    {
        // Every listed key must be present, or the dictionary indexer throws. String fields become
        // null on a type mismatch. Numeric fields go through Convert.ToInt32, so boxed longs or
        // doubles are accepted. tags stays null unless the value is exactly a List<string>. Input
        // that is not a dictionary falls through to the base converter.
        Dictionary<string, object> dict = value as Dictionary<string, object>;
        if (dict != null)
        {
            KongregateProduct product = new KongregateProduct
            {
                name = dict["name"] as string,
                game_title = dict["game_title"] as string,
                description = dict["description"] as string,
                id = Convert.ToInt32(dict["id"]),
                game_id = Convert.ToInt32(dict["game_id"]),
                identifier = dict["identifier"] as string,
                image_url = dict["image_url"] as string,
                price = Convert.ToInt32(dict["price"]),
                tags = dict["tags"] as List<String>
            };               
 
            return product;
        }
        return base.ConvertFrom(context, culture, value);
    }
 
    public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
    {
        return base.ConvertTo(context, culture, value, destinationType);
    }
}

[TypeConverter(typeof(KongregateProductTypeConverter))]
public class KongregateProduct
{
    public string name;
    public string game_title;
    public string description;
    public int id;
    public int game_id;
    public string identifier;
    public string image_url;
    public int price;
    public List<string> tags;

    public Dictionary<string, string> ToDictionary()
    {
        // All values become strings. Tags are serialized to a JSON array string such as ["sale"],
        // and null tags become the text null.
        return new Dictionary<string, string>()
        {
            { "identifier", identifier },
            { "description", description },
            { "name", name },
            { "game_title", game_title },
            { "id", id.ToString()},
            { "game_id", game_id.ToString() },
            { "image_url", image_url },
            { "price", price.ToString() },
            { "tags", JsonConvert.SerializeObject (tags) }
        };
    }
}
