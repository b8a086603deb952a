using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Xsl;

namespace GenCod
{
    /// <summary>
    /// Generates code from a model file through a template: an XSLT stylesheet applied to the
    /// model's XML.
    /// </summary>
    public class CodeGenerator
    {
        readonly string template, source, output;

        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();

        public CodeGenerator(string template, string source, string output)
        {
            this.template = template;
            this.source = source;
            this.output = output;
        }

        /// <summary>
        /// Writes the output file; returns its path, or null when the template is missing or fails.
        /// </summary>
        public string Generate()
        {
            if (!File.Exists(template))
            {
                Errors.Add("Code template not found: " + template);
                return null;
            }
            try
            {
                var xslt = new XslCompiledTransform();
                xslt.Load(template);
                xslt.Transform(source, output);
                return output;
            }
            catch (Exception e)
            {
                Errors.Add(e.Message);
                return null;
            }
        }
    }
}
