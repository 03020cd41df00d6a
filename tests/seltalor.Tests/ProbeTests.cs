using System;
using System.Linq;
using System.Reflection;
using Xunit;

public class ProbeTests
{
    [Fact] public void Fields()
    {
        var asm = typeof(seltalor.MyClass.IniFile).Assembly;
        var bad = new System.Collections.Generic.List<string>();
        foreach (var n in new[]{"seltalor.MyClass.gVar","seltalor.MyClass.sysFun","seltalor.MyClass.MysqlClass","seltalor.MyClass.UserClass","seltalor.MyClass.GoodsChoseClass","seltalor.MyClass.DocNoClass","seltalor.MyClass.CSClass","seltalor.MyClass.CompanyClass","seltalor.MyClass.BarcodeClass","seltalor.MyClass.sysParaClass","seltalor.MyClass.LicenseClass","seltalor.MyClass.CurrencyClass"})
        {
            var t = asm.GetType(n);
            foreach (var f in t.GetFields(BindingFlags.Static|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic))
            {
                try { var x = f.FieldType.FullName; } catch (Exception e) { bad.Add(n + "." + f.Name + ": " + e.GetType().Name); }
            }
            foreach (var p in t.GetProperties(BindingFlags.Static|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic))
            {
                try { var x = p.PropertyType.FullName; } catch (Exception e) { bad.Add(n + "." + p.Name + ": " + e.GetType().Name); }
            }
        }
        Assert.Equal("", string.Join("\n", bad));
    }
}
