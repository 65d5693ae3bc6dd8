/*
 * Lists the languages whose files the engine can be given. Each language is a small subclass of
 * one base class that only fixes a display name and a set of extensions and holds the model it is
 * built with. Nothing here decides which language owns a file: ".config" belongs to WebConfig and
 * ".xaml" to XML, while other code, such as SyntaxTrees, picks its own parsers by extension. The
 * file also holds a language-support class that carries the language array and reports no
 * front-end marker groups, and a configuration strategy that only wraps a language support.
 */
using System.Collections.Generic;
using System.Linq;
using Telerik.JustCode.CommonLanguageModel;
using Telerik.JustCode.CommonLanguageModel.Core;
using Telerik.JustCode.CommonLanguageModel.Data;
using Telerik.JustCode.CommonLanguageModel.Engine;

namespace Telerik.JustCode.LanguageFrontend
{
    /// <summary>A language known by its name and the extensions of its files.</summary>
    public abstract class FileLanguageBase : IFileLanguage
    {
        /// <summary>
        /// The params array is kept in the order it is written, for example ".html" then ".htm"; a
        /// call with no extensions gives an empty array.
        /// </summary>
        protected FileLanguageBase(Model model, string name, params string[] extensions)
        {
            this.Model = model;
            this.Name = name;
            // The array is stored as passed and exposed only as IEnumerable.
            this.Extensions = extensions;
        }

        public Model Model { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<string> Extensions { get; private set; }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Roslyn.CSharp
{
    public class RoslynCSharpFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// Extensions carry the leading dot, the form System.IO.Path.GetExtension returns, and are
        /// written in lower case.
        /// </summary>
        public RoslynCSharpFileLanguage(Model model) : base(model, "C#", ".cs") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Roslyn.VisualBasic
{
    public class RoslynVisualBasicFileLanguage : FileLanguageBase
    {
        public RoslynVisualBasicFileLanguage(Model model) : base(model, "VB.NET", ".vb") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.JavaScript
{
    public class JavaScriptFileLanguage : FileLanguageBase
    {
        public JavaScriptFileLanguage(Model model) : base(model, "JavaScript", ".js") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Html
{
    public class HtmlFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// Both .html and .htm map to this one language.
        /// </summary>
        public HtmlFileLanguage(Model model) : base(model, "HTML", ".html", ".htm") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Css
{
    public class CssFileLanguage : FileLanguageBase
    {
        public CssFileLanguage(Model model) : base(model, "CSS", ".css") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Less
{
    public class LessFileLanguage : FileLanguageBase
    {
        public LessFileLanguage(Model model) : base(model, "LESS", ".less") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Razor
{
    public class RazorFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// C# and VB Razor pages share this language.
        /// </summary>
        public RazorFileLanguage(Model model) : base(model, "Razor", ".cshtml", ".vbhtml") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Asp
{
    public class AspFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// Pages, user controls and master pages are grouped under one name.
        /// </summary>
        public AspFileLanguage(Model model) : base(model, "ASP.NET", ".aspx", ".ascx", ".master") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Ashx
{
    public class AshxFileLanguage : FileLanguageBase
    {
        public AshxFileLanguage(Model model) : base(model, "ASHX", ".ashx") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.WebConfig
{
    public class WebConfigFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// Matches by extension, so every .config file belongs to this language, not only
        /// web.config.
        /// </summary>
        public WebConfigFileLanguage(Model model) : base(model, "WebConfig", ".config") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Xml
{
    public class XmlFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// .xaml files belong to the XML language; no separate XAML language is declared here.
        /// </summary>
        public XmlFileLanguage(Model model) : base(model, "XML", ".xml", ".xaml") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Dtd
{
    public class DtdFileLanguage : FileLanguageBase
    {
        public DtdFileLanguage(Model model) : base(model, "DTD", ".dtd") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Resx
{
    public class ResxFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// .resx files get a language of their own here, while SyntaxTrees parses them as XML.
        /// </summary>
        public ResxFileLanguage(Model model) : base(model, "RESX", ".resx") { }
    }
}

namespace Telerik.JustCode.LanguageFrontend.Dotnet
{
    using System.Collections.Generic;
    using System.Linq;
    using Telerik.JustCode.CommonLanguageModel;
    using Telerik.JustCode.CommonLanguageModel.Data;
    using Telerik.JustCode.CommonLanguageModel.Engine;

    /// <summary>The signature files made from referenced assemblies.</summary>
    public class MetadataFileLanguage : FileLanguageBase
    {
        /// <summary>
        /// Stands for the .metadata files that carry signatures read from assemblies.
        /// </summary>
        public MetadataFileLanguage(Model model) : base(model, "Metadata", ".metadata") { }
    }

    /// <summary>The engine's languages; none of the front ends defines code markers of its own.</summary>
    public class CLMEngineLanguageSupport : IEngineLanguageSupport
    {
        public CLMEngineLanguageSupport(IFileLanguage[] fileLanguages)
        {
            // The array is held as given, so it is the same array the caller has.
            this.FileLanguages = fileLanguages;
        }

        public IFileLanguage[] FileLanguages { get; private set; }

        public IEnumerable<CodeMarkerGroup> FrontendCodeMarkerGroups
        {
            // Always an empty sequence, so no front end adds marker groups of its own.
            get { return Enumerable.Empty<CodeMarkerGroup>(); }
        }
    }

    public class DotnetEngineConfigurationStrategy : IEngineConfigurationStrategy
    {
        public DotnetEngineConfigurationStrategy(IEngineLanguageSupport languageSupport)
        {
            // Only holds the language support it is given.
            this.LanguageSupport = languageSupport;
        }

        public IEngineLanguageSupport LanguageSupport { get; private set; }
    }
}
