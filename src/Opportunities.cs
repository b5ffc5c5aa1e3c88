using System;
using System.ComponentModel;
using System.Linq;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.Framework.Database;
using Act.Framework.Phones;
using Act.Framework.Opportunities;
using Act.Framework.Entities;
using Act.Framework.Lookups;
using Act.Framework.ComponentModel;
using Act.Framework.Groups;
using Act.Framework.Notes;
using Act.Framework.SupplementalFiles;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Users;
using System.Windows.Forms;
using Act.Shared.Collections;
namespace IxviVex
{
    /// <summary>
    /// Methods for dealing with Opportunities in act!
    /// </summary>
    public class Opportunities : MutableEntities
    {
        /// <summary>
        /// Initializes an action of "Opportunities" class with as specified reference library.
        /// </summary>
        /// <param name="actLibrary"></param>
        public Opportunities(ActLibrary actLibrary)
            : base(actLibrary, RecordType.Opportunity)
        {
            // The library and its framework handle are kept for every call below.
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        /// <summary>
        /// Returns the sum total discount of a specific opportunitys products.
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <returns></returns>
        public decimal TotalDiscount(Opportunity opportunity)
        {
            decimal discount = 0;
            if (opportunity != null)
            {
                CustomEntityList<OpportunityProduct> productList = opportunity.GetProducts(null);
                if (productList != null && productList.Count > 0)
                {
                    foreach (OpportunityProduct prod in productList)
                    {
                        // Each line's discount is the per-unit gap between list price and
                        // discounted price times the quantity, so Price 100, DiscountPrice 90 and
                        // Quantity 3 add 30. A null opportunity or one with no products gives 0.
                        discount += (prod.Price - prod.DiscountPrice) * prod.Quantity;
                    }
                }
            }
            return discount;
        }


        /// <summary>
        /// Returns an Opporutniy act entity
        /// </summary>
        /// <param name="_ID">Act ID of the opportunity</param>
        /// <returns>An act opporutniy entity</returns>
        public Opportunity getOppportunity(Guid _ID)
        {
            return actfwk.Opportunities.GetOpportunitiesByID(null, new Guid[] { _ID })[0];
        }

        /// <summary>
        /// Returns an Product act entity
        /// </summary>
        /// <param name="_Name">Product Name</param>
        /// <returns>An act opporutniy product entity</returns>
        public Product getProduct(string _Name)
        {
            return actfwk.Products.GetProductByName(_Name);
        }


        /// <summary>
        /// Returns an Product act entity by item number
        /// </summary>
        /// <param name="_ItemNumber">Item number of product</param>
        /// <returns>An act opporutniy product entity</returns>
        public Product getProductByItemNumber(string _ItemNumber)
        {
            return actfwk.Products.GetProductByItemNumber(_ItemNumber);
        }

        /// <summary>
        /// Returns an CustomEntityFieldDescriptor act entity associated with a custom opportunity product field.
        /// </summary>
        /// <param name="_FieldName">Field Name</param>
        /// <returns></returns>
        public CustomEntityFieldDescriptor getOpportunityProductFieldDescriptor(string _FieldName)
        {
            // Any exception while reading descriptors is swallowed, so a failed read and a name
            // with no match both end in the same "Invalid Field Name" exception.
            try
            {
                DBFieldDescriptor[] fdlist = actfwk.Products.OpportunityProductManager.GetFieldDescriptors();
                foreach (DBFieldDescriptor fd in fdlist)
                {                    
                    // A name matches either as "Table.Column" (case-sensitive) or as the display
                    // name ignoring case. The first descriptor matching either way wins.
                    if (fd.TableName + "." + fd.ColumnName == _FieldName)
                        return (CustomEntityFieldDescriptor)fd;

                    if (_FieldName.ToLower() == fd.DisplayName.ToLower())
                        return (CustomEntityFieldDescriptor)fd;
                }
            }
            catch
            { }

            throw new System.Exception(string.Format("Invalid Field Name: {0}", _FieldName));
        }

        /// <summary>
        /// Returns an CustomEntityFieldDescriptor act entity associated with a custom opportunity product field.
        /// </summary>
        /// <param name="_FieldName">Field Name</param>
        /// <returns></returns>
        public CustomEntityFieldDescriptor getProductFieldDescriptor(string _FieldName)
        {
            return getSuperProductFieldDescriptor(_FieldName);
        }

        /// <summary>
        /// Returns an CustomEntityFieldDescriptor act entity associated with a custom opportunity product field.
        /// </summary>
        /// <param name="_FieldName">Field Name</param>
        /// <returns></returns>
        public CustomEntityFieldDescriptor getSuperProductFieldDescriptor(string _FieldName)
        {
            try
            {
                DBFieldDescriptor[] fdlist = actfwk.Products.GetFieldDescriptors();
                CustomEntityFieldDescriptor[] cffdlist = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();               
                foreach (CustomEntityFieldDescriptor cfd in cffdlist)
                {
                    // Only opportunity product custom fields are searched. Descriptors without a
                    // display name are skipped and the comparison ignores case.
                    if (cfd.DisplayName != null && _FieldName.ToLower() == cfd.DisplayName.ToLower())
                        return cfd;
                }
            }
            catch
            { }
            throw new System.Exception(string.Format("Invalid Opportunity Product Field Name: {0}", _FieldName));
        }

        /// <summary>
        /// Returns an CustomEntityFieldDescriptor act entity associated with a custom opportunity product field.
        /// </summary>
        /// <param name="_FieldName">Field Name (usually ColumnName).</param>
        /// <returns></returns>
        public CustomEntityFieldDescriptor getProductFieldDescriptor_ByColumnName(string _FieldName)
        {
            try
            {
                CustomEntityFieldDescriptor[] cffdlist = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                foreach (CustomEntityFieldDescriptor cfd in cffdlist)
                {
                    // Matches only the exact, case-sensitive "Table.Column" form; display names
                    // are not tried.
                    if (_FieldName == string.Format("{0}.{1}", cfd.TableName, cfd.ColumnName))
                        return cfd;
                }
            }
            catch
            { }
            throw new System.Exception(string.Format("Invalid Opportunity Product Field Name: {0}", _FieldName));
        }


        /// <summary>
        /// Returns a datetime value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, string _FieldName)
        {
            MutableEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
            return getProductField_DateTime(_OppProduct, fd);
        }

        /// <summary>
        /// Returns a datetime value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public DateTime getProductField_DateTime(OpportunityProduct _OppProduct, MutableEntityFieldDescriptor _FieldDescriptor)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != System.DBNull.Value && val != null)
                {
                    // Missing, DBNull, non-date or unparseable values all give DateTime.MinValue,
                    // so callers test for that value rather than null. Strings are parsed with the
                    // current culture.
                    if (val.GetType() == typeof(DateTime))
                        return (DateTime)val;
                    else if (val.GetType() == typeof(string))
                    {
                        DateTime ret;
                        if (DateTime.TryParse(val.ToString(), out ret))
                            return ret;
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the formatted string stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <param name="_LongDateFormat">True to return the date in a long format</param>
        /// <returns>Returns a formatted string representation of a custom opportunity product field value.</returns>
        public string getProductField_String(OpportunityProduct _OppProduct, string _FieldName, bool _LongDateFormat = false)
        {
            if (_OppProduct != null)
            {
                CustomEntityFieldDescriptor fd = getOpportunityProductFieldDescriptor(_FieldName);
                _FieldName = fd.DisplayName;
                object val = fd.GetValue(_OppProduct);
                if (val != null)
                {
                    // The long form shows the day without a leading zero, the full month name and
                    // a four-digit year. The short form and the currency symbol follow the current
                    // culture.
                    if ((fd.ACTFieldType == FieldDataType.Date || fd.ACTFieldType == FieldDataType.DateIncremental) && val.GetType() == typeof(System.DateTime))
                        return _LongDateFormat ? ((System.DateTime)val).ToString("d MMMM yyyy") : ((System.DateTime)val).ToShortDateString();
                    else if (fd.ACTFieldType == FieldDataType.DecimalCurrency && val.GetType() == typeof(decimal))
                        return ((decimal)val).ToString("c");
                }
                // DBNull and null both become an empty string; other values use their own
                // ToString.
                return (val == System.DBNull.Value || val == null) ? "" : val.ToString();
            }
            else
                return string.Empty;
        }


        /// <summary>
        /// Returns the formatted string stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_FieldName">Opportunity Product Field</param>
        /// <param name="_LongDateFormat">True to return the date in a long format</param>
        /// <returns>Returns a formatted string representation of a custom opportunity product field value.</returns>
        public string getProductField_StringHTML(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            string text = getProductField_String(_OppProduct, _FieldDescriptor, _StringFormat);
             if(!string.IsNullOrEmpty(text))
            {
                // Windows line breaks are replaced first. Bare line feeds are only replaced when
                // no Windows line break is present, so text mixing both keeps its bare line feeds.
                if (text.Contains(Environment.NewLine))
                { text = text.Replace(Environment.NewLine, "<br>"); }
                else if(text.Contains("\n"))
                { text = text.Replace("\n", "<br>"); } 
            }
            return text;

        }


        /// <summary>
        /// Returns the formatted string stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_FieldName">Opportunity Product Field</param>
        /// <param name="_LongDateFormat">True to return the date in a long format</param>
        /// <returns>Returns a formatted string representation of a custom opportunity product field value.</returns>
        public string getProductField_String(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, string _StringFormat = null)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != null)
                {
                    if ((_FieldDescriptor.ACTFieldType == FieldDataType.Date || _FieldDescriptor.ACTFieldType == FieldDataType.DateIncremental) && val.GetType() == typeof(System.DateTime))
                        return ((System.DateTime)val).ToShortDateString();
                    else if (_FieldDescriptor.ACTFieldType == FieldDataType.Time && val is DateTime)
                        return ((System.DateTime)val).ToShortTimeString();
                    else if (_FieldDescriptor.ACTFieldType == FieldDataType.DateTime && val is DateTime)
                        return ((System.DateTime)val).ToString();
                    else if (_FieldDescriptor.ACTFieldType == FieldDataType.DecimalCurrency && val.GetType() == typeof(decimal))
                        return ((decimal)val).ToString("c");
                }
                return (val == System.DBNull.Value || val == null) ? "" : val.ToString();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the fields value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns>Returns the field value.</returns>
        public object getProductField(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                return _FieldDescriptor.GetValue(_OppProduct);
            }
            else
                return null;                           
        }

        /// <summary>
        /// Returns a nullable int stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="oppProduct"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public int? getProductField_IntN(OpportunityProduct oppProduct, string fieldName)
        {
            return getProductField_IntN(oppProduct, getProductFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns a nullable int stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <returns></returns>
        public int? getProductField_IntN(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Integer && val is int)
                        return (int)val;
                    else if ((_FieldDescriptor.ACTFieldType == FieldDataType.Decimal || _FieldDescriptor.ACTFieldType == FieldDataType.DecimalCurrency) && val is decimal)
                        return Convert.ToInt32(val);
                }
                // Values that are neither an int nor a decimal are unboxed directly as int here.
                // DBNull and null give null.
                return (val != DBNull.Value && val != null) ? (int?)val : null;
            }
            else
                return null;
        }

        /// <summary>
        /// Returns an decimal value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <returns>Returns a decimal.</returns>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName)
        {
            CustomEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, fd);
        }

        /// <summary>
        /// Returns an nullable decimal value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <returns>Returns a nullable decimal.</returns>
        public decimal? getProductField_DecimalN(OpportunityProduct _OppProduct, string _FieldName)
        {
            CustomEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
            // An empty field gives null; any other value goes through the non-nullable overload.
            object val = getProductField(_OppProduct, fd);
            return (val != DBNull.Value && val != null) ? getProductField_Decimal(_OppProduct, fd) : (decimal?)null;
        }

        /// <summary>
        /// Returns an decimal value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <returns>Returns a decimal.</returns>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, string _FieldName, decimal _DefaultValue)
        {
            CustomEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
            return getProductField_Decimal(_OppProduct, fd, _DefaultValue);
        }

        /// <summary>
        /// Returns an decimal value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor">Opportunity Product Field Descriptor</param>
        /// <returns>Returns a decimal.</returns>
        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, decimal _DefaultValue)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Decimal && val is decimal)
                        return (decimal)val;
                    else if ((_FieldDescriptor.ACTFieldType == FieldDataType.Decimal || _FieldDescriptor.ACTFieldType == FieldDataType.DecimalCurrency)  && val is decimal)
                        return Convert.ToDecimal(val);
                }
                // A DBNull or null value gives the default, as does a null descriptor or product.
                return (val != DBNull.Value && val != null) ? (decimal)val : _DefaultValue;
            }
            else
                return _DefaultValue;
        }

        public decimal getProductField_Decimal(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Decimal && val is decimal)
                        return (decimal)val;
                    else if ((_FieldDescriptor.ACTFieldType == FieldDataType.Decimal || _FieldDescriptor.ACTFieldType == FieldDataType.DecimalCurrency) && val is decimal)
                        return Convert.ToDecimal(val);
                }
                // Same rule as the overload with a default, with zero as the default.
                return (val != DBNull.Value && val != null) ? (decimal)val : Decimal.Zero;
            }
            else
                return Decimal.Zero;
        }

        public bool getProductField_Bool(OpportunityProduct _OppProduct, string _FieldName)
        {
            if (!string.IsNullOrEmpty(_FieldName))
            {
                // An unknown field name throws from the descriptor lookup rather than returning
                // false.
                CustomEntityFieldDescriptor fd = getProductFieldDescriptor(_FieldName);
                if (fd != null && _OppProduct != null)
                {
                    object val = fd.GetValue(_OppProduct);
                    if (val != null)
                    {
                        // A non-boolean value is parsed from its text ("true"/"false", any case).
                        // Anything else, or an empty field, gives false.
                        if (fd.ACTFieldType == FieldDataType.Booleans && val is bool)
                            return (bool)val;
                        else
                        {
                            bool ret;
                            if (bool.TryParse(val.ToString(), out ret))
                                return ret;
                        }
                    }
                }
            }
            return false;
        }

        public bool getProductField_Bool(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor)
        {
            if (_FieldDescriptor != null && _OppProduct != null)
            {
                object val = _FieldDescriptor.GetValue(_OppProduct);
                if (val != null)
                {
                    if (_FieldDescriptor.ACTFieldType == FieldDataType.Booleans && val is bool)
                        return (bool)val;
                    else
                    {
                        bool ret;
                        if (bool.TryParse(val.ToString(), out ret))
                            return ret;
                    }
                }
            }
            return false;
        }

        public int getProductField_Int(OpportunityProduct oppProduct, string fieldname, int defaultValue)
        {
            // The name lookup throws for an unknown field; only an empty value falls back to the
            // default.
            int? val = getProductField_IntN(oppProduct, fieldname);      
            return val != null ? val.Value : defaultValue;        
        }

        public int getProductField_Int(OpportunityProduct _OppProduct, CustomEntityFieldDescriptor _FieldDescriptor, int _DefaultValue)
        {
            int? val = getProductField_IntN(_OppProduct, _FieldDescriptor);
            return val != null ? val.Value : _DefaultValue;
        }

        /// <summary>
        /// Sets the string value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <param name="_FieldValue">String Value</param>
        public void setProductField(OpportunityProduct _Product, string _FieldName, object _FieldValue)
        {
            try
            {
                // A non-empty record manager value is resolved to a user and the method returns
                // whether or not a user was found. An empty value falls through to the ordinary
                // field lookup.
                if (_FieldName == "Record Manager")
                {
                    if (_FieldValue != null && !string.IsNullOrEmpty(_FieldValue.ToString()))
                    {
                        User owner = ac.Users.getUser(null, _FieldValue.ToString(), false);
                        if (owner != null)
                            _Product.SetRecordManager(owner);
                        return;
                    }
                }
                // The name is matched case-insensitively against opportunity product custom field
                // display names. An unknown name throws and is rethrown below with the field name
                // prefixed.
                CustomEntityFieldDescriptor fd = getSuperProductFieldDescriptor(_FieldName);
                if (fd != null)
                {
                    if (_FieldValue != null)
                        setField(_Product, fd, _FieldValue);
                    else
                        setField(_Product, fd, "");
                }
            }
            catch (System.Exception ex)
            {
                // The field name is prepended so callers setting many fields can tell which one
                // failed; the original stack trace is not kept.
                throw new System.Exception(string.Format("{0}: {1}", _FieldName, ex.Message));
            }
        }

        /// <summary>
        /// Sets the string value stored in a custom product field the opportunity product entity.
        /// </summary>
        /// <param name="_FieldName">Opportunity Product Field Name</param>
        /// <param name="_FieldValue">String Value</param>
        public void setProductField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            try
            {
                if (_FieldDescriptor != null)
                {
                    if (_FieldValue != null)
                        setField(_Product, _FieldDescriptor, _FieldValue);
                    else
                        setField(_Product, _FieldDescriptor, "");
                }
            }
            catch(Exception ex)
            {
                throw new System.Exception(string.Format("{0}",ex.Message));
            }
        }

        /// <summary>
        /// Sets a custom product field value in the opportunity product entity.
        /// </summary>
        /// <param name="_OppProduct"></param>
        /// <param name="_FieldDescriptor"></param>
        /// <param name="_FieldValue"></param>
        public void setField(OpportunityProduct _Product, CustomEntityFieldDescriptor _FieldDescriptor, object _FieldValue)
        {
            if (_FieldDescriptor == null)
                return;
            {
                // Null, or a value whose text is empty, clears the field by writing an empty
                // string whatever the field type.
                if (_FieldValue == null || _FieldValue.ToString() == string.Empty)
                    _FieldDescriptor.SetValue(_Product, "");
                else
                {
                    string txt = _FieldValue.ToString();
                    // The record manager is matched by the descriptor's display name and set from
                    // a user lookup. An unknown user leaves it unchanged.
                    if (_FieldDescriptor.DisplayName == "Record Manager")
                    {
                        User owner = ac.Users.getUser(null, txt, false);
                        if (owner != null)
                            _Product.SetRecordManager(owner);
                    }
                    else
                    {
                        switch (_FieldDescriptor.ACTFieldType)
                        {
                            case FieldDataType.Date:
                            case FieldDataType.DateTime:
                            case FieldDataType.DateIncremental:
                                IFormatProvider culture = new System.Globalization.CultureInfo("en-AU", true);
                                try
                                {
                                    // A DateTime equal to DateTime.MinValue is not stored
                                    // directly. It falls through to text parsing of its string
                                    // form.
                                    if (typeof(DateTime) == _FieldValue.GetType() && (DateTime)_FieldValue != DateTime.MinValue)
                                        _FieldDescriptor.SetValue(_Product, _FieldValue);
                                    else if (_FieldValue is double)
                                        _FieldDescriptor.SetValue(_Product, DateTime.FromOADate((double)_FieldValue));
                                    else if (_FieldValue is decimal)
                                        _FieldDescriptor.SetValue(_Product, DateTime.FromOADate(Convert.ToDouble((decimal)_FieldValue)));
                                    else
                                    {
                                        // Any other value goes through the library's date parser.
                                        // An unparseable value clears the field instead of keeping
                                        // its old value.
                                        DateTime? val = ac.parseDate(txt);
                                        if (val != null)
                                            _FieldDescriptor.SetValue(_Product, val.Value);
                                        else
                                            _FieldDescriptor.SetValue(_Product, "");
                                    }
                                }
                                catch
                                { }
                                break;
                            case FieldDataType.Phone:
                                // Phone fields are written through the phone descriptor looked up
                                // by "Table.Column", formatted for the country derived from the
                                // product itself.
                                PhoneNumberFieldDescriptor cfdp = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(_FieldDescriptor.TableName + "." + _FieldDescriptor.ColumnName);
                                string countryName = actfwk.PhoneManager.CountryNameFromEntity(_Product);
                                cfdp.SetValue(_Product, ac.formatPhone(txt, countryName, false));
                                break;
                            case FieldDataType.Integer:
                                // "N/A" clears the field. An int equal to int.MinValue or
                                // int.MaxValue is also treated as empty and clears it.
                                if (txt == "N/A")
                                    _FieldDescriptor.SetValue(_Product, "");
                                else if (typeof(int) == _FieldValue.GetType())
                                {
                                    if ((int)_FieldValue == int.MinValue || (int)_FieldValue == int.MaxValue)
                                        _FieldDescriptor.SetValue(_Product, "");
                                    else
                                        _FieldDescriptor.SetValue(_Product, _FieldValue);
                                }
                                else
                                    _FieldDescriptor.SetValue(_Product, (int)Convert.ToDecimal(txt.TrimEnd(new char[] { '%' })));
                                break;
                            case FieldDataType.Decimal:
                            case FieldDataType.DecimalCurrency:
                                if (txt == "N/A")
                                    _FieldDescriptor.SetValue(_Product, "");
                                else if (typeof(decimal) == _FieldValue.GetType())
                                    _FieldDescriptor.SetValue(_Product, _FieldValue);
                                else if (typeof(double) == _FieldValue.GetType())
                                    _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(_FieldValue));
                                else
                                {
                                    // Spaces, dollar signs and a trailing percent sign are removed
                                    // before conversion, so "$1 250.50" stores 1250.50. Conversion
                                    // uses the current culture and throws on anything else left
                                    // over.
                                    txt = txt.Replace(" ", "").Replace("$", "").TrimEnd(new char[] { '%' });
                                    _FieldDescriptor.SetValue(_Product, Convert.ToDecimal(txt));
                                }
                                break;
                            case FieldDataType.Booleans:
                                bool tf = false;
                                if (bool.TryParse(txt, out tf))
                                    _FieldDescriptor.SetValue(_Product, tf);
                                else
                                {
                                    // Values bool.TryParse accepts ("true"/"false", any case) are
                                    // used as is. Otherwise only "x" in either case means true,
                                    // and every other value writes false rather than leaving the
                                    // field alone.
                                    if (txt.ToLower() == "x") // just set Yes as 'x'
                                        _FieldDescriptor.SetValue(_Product, true);
                                    else
                                        _FieldDescriptor.SetValue(_Product, false);
                                }
                                break;
                            case FieldDataType.String:
                            case FieldDataType.TextMemo:
                            case FieldDataType.WideMemo:
                            case FieldDataType.RightTrimmedString:
                                StringSizeAttribute sza = (StringSizeAttribute)_FieldDescriptor.Attributes[typeof(StringSizeAttribute)];
                                // Text longer than the column's declared size is cut to fit: with
                                // size 10, a 15-character value keeps its first 10 characters.
                                if (sza.Size < txt.Length)
                                    _FieldDescriptor.SetValue(_Product, txt.Substring(0, (int)sza.Size));
                                else
                                    _FieldDescriptor.SetValue(_Product, txt);
                                break;
                            default:
                                _FieldDescriptor.SetValue(_Product, txt);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new Opportunity product entity.
        /// </summary>
        /// <param name="_Name">Product Name</param>
        /// <returns></returns>
        public OpportunityProduct new_OpportunityProduct(string _Name, decimal _Cost, decimal _Price, decimal _Quantity, Opportunity opportunity = null)
        {

            return new_OpportunityProduct(_Name, "", _Cost, _Price, _Quantity, Decimal.Zero, opportunity);
        }
        public OpportunityProduct new_OpportunityProduct(string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount, Opportunity opportunity = null)
        {
            // The new entity is saved only when an opportunity is given. Otherwise the caller must
            // link it and call Update itself.
            OpportunityProduct p = actfwk.Products.OpportunityProductManager.CreateCustomEntity();
            p.Name = _Name;
            p.ItemNumber = _ItemNumber;
            p.Cost = _Cost;
            p.Price = _Price;
            p.Quantity = _Quantity;
            p.Discount = _Discount;
            if(opportunity != null) 
            {
                p.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                p.Update();
            }

            return p;
        }

        /// <summary>
        /// Adds a new Opportunity product entity.
        /// Catches exception and retries 5 times 
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name">Product Name</param>
        /// <returns></returns>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, string _Name, decimal _Cost, decimal _Price, decimal _Quantity)
        {

            return add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity);
        }

        /// <summary>
        /// Adds a new Opportunity product entity.
        /// Catches exception and retries 5 times 
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name">Product Name</param>
        /// <returns></returns>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity)
        {
            // Up to five attempts in total. Every failure shows a modal message box, and after the
            // fifth the loop breaks and the method returns null rather than rethrowing. The
            // message text names a registration fee product whatever the product name is.
            int retries = 0;
            while (true)
            {
                try
                {
                    return add_OpportunityProduct(_Opp, _Name, _ItemNumber, _Cost, _Price, _Quantity, Decimal.Zero);
                }
                catch (System.Exception ex)
                {
                    retries++;
                    if (retries < 5)
                    {
                        MessageBox.Show(string.Format("Error adding Registration Fee opportunity product:\n\n{0}\n\nPress Ok to retry adding the opportunity product.", ex.Message),
                                         "IxviVex | Opportunity Product Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(string.Format("Error adding Registration Fee opportunity product after 5 retries:\n\n{0}", ex.Message),
                                           "IxviVex | Opportunity Product Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a new Opportunity product entity.
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name">Product Name</param>
        /// <param name="_Quantity">Quantity</param>
        /// <returns></returns>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, string _Name, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {

            return add_OpportunityProduct(_Opp, _Name, "", _Cost, _Price, _Quantity, _Discount);
        }

        /// <summary>
        /// Adds a new Opportunity product entity.
        /// </summary>
        /// <param name="_Opp"></param>
        /// <param name="_Name">Product Name</param>
        /// <param name="_Quantity">Quantity</param>
        /// <returns></returns>
        public OpportunityProduct add_OpportunityProduct(Opportunity _Opp, string _Name, string _ItemNumber, decimal _Cost, decimal _Price, decimal _Quantity, decimal _Discount)
        {
            // The product is created without an opportunity, so nothing is saved here. Linking,
            // discount and item number are applied first and then written in one Update,
            // overriding the empty item number and zero discount the four-argument overload sets.
            OpportunityProduct product = new_OpportunityProduct(_Name, _Cost, _Price, _Quantity);
            product.SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opp));
            product.Discount = _Discount;
            product.ItemNumber = _ItemNumber;
            product.Update();
            return product;
        }

        /// <summary>
        /// Only user fields 1 to 8 exist; any other number gives null.
        /// </summary>
        private object getUserFieldValue(Opportunity _Opportunity, int _UserFieldNumber)
        {
            object fieldval = null;
            switch (_UserFieldNumber)
            {
                case 1:
                    fieldval = _Opportunity.User1;
                    break;
                case 2:
                    fieldval = _Opportunity.User2;
                    break;
                case 3:
                    fieldval = _Opportunity.User3;
                    break;
                case 4:
                    fieldval = _Opportunity.User4;
                    break;
                case 5:
                    fieldval = _Opportunity.User5;
                    break;
                case 6:
                    fieldval = _Opportunity.User6;
                    break;
                case 7:
                    fieldval = _Opportunity.User7;
                    break;
                case 8:
                    fieldval = _Opportunity.User8;
                    break;
            }
            return fieldval;

        }
        public decimal getUserField_Decimal(Opportunity _Opportunity, int _UserFieldNumber)
        {
            object fieldval = getUserFieldValue(_Opportunity, _UserFieldNumber);
            // Only a stored decimal is returned; any other type or an empty field gives zero.
            if (fieldval != null && fieldval.GetType() == typeof(decimal))
                return (decimal)fieldval;

            return decimal.Zero;
        }

        public DateTime getUserField_DateTime(Opportunity _Opportunity, int _UserFieldNumber)
        {
            object fieldval = getUserFieldValue(_Opportunity, _UserFieldNumber);
            // Strings are parsed with the current culture. Anything unusable gives
            // DateTime.MinValue.
            if (fieldval != null && fieldval.GetType() == typeof(DateTime))
                return (DateTime)fieldval;
            else if (fieldval != null && fieldval.GetType() == typeof(string))
            {
                DateTime ret;
                if (DateTime.TryParse(fieldval.ToString(), out ret))
                    return ret;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Numbers outside 1 to 8 are ignored without error and nothing is written.
        /// </summary>
        public void setUserField(Opportunity _Opportunity, int _UserFieldNumber, object _FieldValue)
        {
            switch (_UserFieldNumber)
            {
                case 1:
                    _Opportunity.User1 = _FieldValue;
                    break;
                case 2:
                    _Opportunity.User2 = _FieldValue;
                    break;
                case 3:
                    _Opportunity.User3 = _FieldValue;
                    break;
                case 4:
                    _Opportunity.User4 = _FieldValue;
                    break;
                case 5:
                    _Opportunity.User5 = _FieldValue;
                    break;
                case 6:
                    _Opportunity.User6 = _FieldValue;
                    break;
                case 7:
                    _Opportunity.User7 = _FieldValue;
                    break;
                case 8:
                    _Opportunity.User8 = _FieldValue;
                    break;
            }
        }

        public string GetDetailsText(Opportunity opportunity)
        {
            // Notes are sorted by creation time ascending, so the first entry is the oldest note
            // on the opportunity, which is treated as its details.
            NoteSortCriteria[] sortByCreateDate = new NoteSortCriteria[] 
                    { new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDateTime), ListSortDirection.Ascending) };
            NoteList oppdetail = actfwk.Notes.GetNotes(sortByCreateDate, opportunity, null, false);
            if (oppdetail != null && oppdetail.Count != 0)
                return Converters.ToPlainText(oppdetail[0].NoteText);
            return string.Empty;
        }
        public Note GetDetailsNote(Opportunity opportunity)
        {
            NoteSortCriteria[] sortByCreateDate = new NoteSortCriteria[] 
                    { new NoteSortCriteria(new NoteFieldDescriptor(NoteField.CreateDateTime), ListSortDirection.Ascending) };
            NoteList oppdetail = actfwk.Notes.GetNotes(sortByCreateDate, opportunity, null, false);
            if (oppdetail != null && oppdetail.Count != 0)
                return oppdetail[0];
            return null;
        }

        public void AddDetailsNote(Opportunity opportunity, string noteDetails, DateTime? noteDateTime = null)
        {
            // With no time given, the note is stamped with the local current time.
            if (!noteDateTime.HasValue)
                noteDateTime = DateTime.Now;

            OpportunityList oppList = actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity);
            NoteType systemNote = new NoteType(SystemNoteType.Opportunity_Other);
            // The current user is passed as both user identifiers of the new note.
            Note note = actfwk.Notes.CreateNote(systemNote, noteDetails, noteDateTime.Value, false, null, null, null, oppList, null,
                actfwk.CurrentUser.ID, actfwk.CurrentUser.ID);
            note.Update();
        }

        /// <summary>
        /// Returns the list of opportunity entities edited after the given date time.
        /// </summary>
        /// <param name="_EditDate"></param>
        /// <returns></returns>
        public OpportunityList getOpportunitiesEditedAfter(DateTime _EditDate)
        {
            MutableEntityFieldDescriptor fd = getFieldDescriptor("Edit Date");            
            if (fd != null)
            {
                // The date is passed as text in the current culture's format and matched strictly
                // after it, so a record edited at exactly that moment is excluded.
                Criteria[] criteria = new Criteria[]
                    {
                        new Criteria(LogicalOperator.And, 0, 0, actfwk.Lookups.GetCriteriaColumn(fd), OperatorEnum.GreaterThan, _EditDate.ToString())
                    };
                OpportunityView view = actfwk.Lookups.LookupOpportunitiesReplace(criteria);

                return view.GetOpportunities(null);
            }
            // Null means no "Edit Date" field was found, not an empty result.
            return null;
        }



        public OpportunityList getOpportunitiesByField(string _SearchFieldName, object _SearchValue)
        {
            MutableEntityFieldDescriptor fd = getFieldDescriptor(_SearchFieldName);
            return getOpportunitiesByField(fd, _SearchValue);
        }

        public OpportunityList getOpportunitiesByField(MutableEntityFieldDescriptor _SearchField, object _SearchValue)
        {
            if (_SearchField != null)
            {
                Criteria[] criteria = new Criteria[]
                    {
                        new Criteria(LogicalOperator.And, 0, 0, actfwk.Lookups.GetCriteriaColumn(_SearchField), OperatorEnum.Equal, _SearchValue)
                    };
                OpportunityView view = actfwk.Lookups.LookupOpportunitiesReplace(criteria);
                // Matches use equality and are ordered by creation date, oldest first. A null
                // descriptor gives null.
                return view.GetOpportunities(SortByCreateDate);
            }
             return null;
        }

        public SortCriteria[] SortByField(string _FieldName)
        {
            return new SortCriteria[] 
                    { new SortCriteria(getFieldDescriptor(_FieldName), ListSortDirection.Ascending) };
        }

        /// <summary>
        /// A new sort array is built on every read.
        /// </summary>
        public SortCriteria[] SortByCreateDate
        {
            get
            {
                    return new SortCriteria[] 
                    { new SortCriteria(getFieldDescriptor("Create Date"), ListSortDirection.Ascending) };
            }
        }

        /// <summary>
        /// Returns the first contact associated with an opportunity entity.
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <returns></returns>
        public Contact getContact(Opportunity _Opportunity)
        {
            // Contacts are ordered by contact name, so the first by name is returned, not the
            // first linked. No contacts gives null.
            ContactList contactList = _Opportunity.GetContacts(ac.Contacts.SortBy_ContactName);
            if (contactList != null && contactList.Count > 0)
                return contactList[0];

            return null;
        }

        /// <summary>
        /// Returns the first company associated with an opportunity entity.
        /// </summary>
        /// <param name="_Opportunity"></param>
        /// <returns></returns>
        public Company getCompany(Opportunity _Opportunity)
        {
            // Companies are ordered by company name; no companies gives null.
            CompanyList compList = _Opportunity.GetCompanies(ac.Companies.SortBy_CompanyName);
            if (compList != null && compList.Count > 0)
                return compList[0];

            return null;
        }


        /// <summary>
        /// Get an Act! process entity by its name
        /// </summary>
        /// <param name="processName">name or the process to fetch</param>
        /// <returns>An act process entity</returns>
        public Process GetProcess(string processName)
        {
            foreach (Process process in actfwk.StageManager.ActiveProcesses)
            {
                // Process names are trimmed before comparing, but the argument is not and the
                // comparison is case-sensitive. No match throws rather than returning null.
                if (process.Name.Trim() == processName)
                    return process;
            }
            throw new System.Exception(string.Format("Invalid process '{0}'", processName));
        }

        /// <summary>
        /// Gets the first stage of an opportunity process.
        /// Assumes string at has a 'Process Name/Stage Name' format.
        /// e.g. GetStage("New Opportunity/Discovery");
        /// </summary>
        /// <param name="processStageNames">string in the format of "Process Name/Stage Name"</param>
        /// <returns></returns>
        public Stage GetStage(string processStageNames)
        {
            // Only the first two segments are used, so "A/B/C" looks up stage B of process A. Text
            // without a slash returns null instead of throwing.
            string[] arr = processStageNames.Split(new char[] { '/' });
            if (arr.Length > 1)
                return GetStage(arr[0], arr[1]);

            return null;
        }

        /// <summary>
        /// Get an Act! stage entity by its process and stage name.
        /// </summary>
        /// <param name="processName">name or the process object stage is contained in</param>
        /// <param name="stageName">name of the stage</param>
        /// <returns>An act stage entity</returns>
        public Stage GetStage(string processName, string stageName)
        {
            Process process = GetProcess(processName);
            return GetStage(process, stageName);
        }

        /// <summary>
        /// Get an Act! stage entity by its stage name
        /// </summary>
        /// <param name="process">Process object containing the stage</param>
        /// <param name="stageName">Name of the stage</param>
        /// <returns>An act stage entity</returns>
        public Stage GetStage(Process process, string stageName)
        {
            foreach (Stage stage in process.Stages)
            {
                // Stage names must match exactly, case included; no match throws.
                if (stage.Name == stageName)
                    return stage;
            }
            throw new System.Exception(string.Format("'{1}' is an invalid stage for process '{0}'", process.Name, stageName));
        }


        /// <summary>
        /// Get an Act! stage entity by its process name and stage number.
        /// </summary>
        /// <param name="process">Process</param>
        /// <param name="stageNumber">Number of the stage</param>
        /// <returns>An act stage entity</returns>
        public Stage GetStage(string processName, int stageNumber)
        {
            Process process = GetProcess(processName);
            return GetStage(process, stageNumber);
        }
        /// <summary>
        /// Get an Act! stage entity by its stage number
        /// </summary>
        /// <param name="process">Process object containing the stage</param>
        /// <param name="stageNumber">Name of the stage</param>
        /// <returns>An act stage entity</returns>
        public Stage GetStage(Process process, int stageNumber)
        {
            foreach (Stage stage in process.Stages)
            {
                // Stage numbers are compared as stored by the process; no match throws.
                if (stage.Number == stageNumber)
                    return stage;
            }
            throw new System.Exception(string.Format("'{1}' is an invalid stage number for process '{0}'", process.Name, stageNumber));
        }

        public string StatusNumberToString(int statusNumber)
        {
            // Only 0 to 3 are mapped; any other number gives an empty string.
            switch (statusNumber)
            {
                case 0:
                    return "Open";
                case 1:
                    return "Won";
                case 2:
                    return "Lost";
                case 3:
                    return "Inactive";
                default:
                    return "";
            }
        }

        public OpportunityStatus GetOpportunityStatus(string statusString)
        {
            // Matching is exact and case-sensitive. Unknown text, including null, is treated as
            // open.
            switch (statusString)
            {
                case "Closed-Lost":
                    return OpportunityStatus.ClosedAndLost;
                case "Closed-Won":
                    return OpportunityStatus.ClosedAndWon;
                case "Inactive":
                    return OpportunityStatus.Inactive;
                case "Open":
                    return OpportunityStatus.Open;
            }
            return OpportunityStatus.Open;
        }
    }
}
