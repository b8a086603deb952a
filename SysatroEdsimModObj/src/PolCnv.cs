/*
 * Builds a PolyExp equation from a compartment model by walking the model's links outward from the
 * central compartment, whose name ends in "1". MakePolyExp reads that compartment and any
 * absorption, then sums the output rates leaving the central compartment and each peripheral one.
 * It fills the transfer constants by the last digit of each peripheral's name and returns null
 * whenever the model has a shape it cannot map. MakePolyRoa sets the route of administration on an
 * existing PolyExp from an input object. Dependencies lists the scaler and covariate symbols
 * behind a compartment's outputs and its volume.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sysatro.Edsim.ModLib;
using Sysatro.Edsim.PolExp;
namespace Sysatro.Edsim.ModObj {
    /// <summary>
    /// The tool class for converting a class model to a polyexponential equation
    /// </summary>
    public static class PolCnv {
        /// <summary>
        /// Make a polyexp equation from a class model
        /// </summary>
        public static PolyExp MakePolyExp(TModel model, List<TObject> comps = null, TInput input = null) {
            model.CalcNorm();

            // comps collects the central compartment and every peripheral found, so a caller's
            // list is filled even when null is returned partway.
            if (comps == null) comps = new List<TObject>();

            var polySeq = new PolyExp();
            // These rates are accumulated with += below, so they must start at zero.
            polySeq.k10 = polySeq.k20 = polySeq.k30 = polySeq.k40 = polySeq.kelm = polySeq.kelr = 0;

            // Find compartment 1
            var C01 = model.Objects.Values.FirstOrDefault(obj => obj.TypeOf(typeof(TCompartment)) ? obj.Name.EndsWith("1") : false) as TCompartment;
            if (C01 == null) return null;
            comps.Add(C01);
            polySeq.Cb = C01.Cb.Value;
            polySeq.V1 = C01.V.Value;

            var abs = model.Objects.Values.FirstOrDefault(obj => obj.TypeOf(typeof(TAbsorption))) as TAbsorption;
            if (abs != null) {
                polySeq.F = abs.F.Value;
                polySeq.t0 = abs.t0.Value;
                polySeq.ka = abs.k.Value;
            }

            // Every link into the central compartment must come from an injection, infusion or
            // absorption; otherwise the separate input must be one of those types, or no equation
            // is made.
            foreach (var lnk in model.Links.Where(lnk => lnk.target.Name == C01.Name)) {
                TObject o = lnk.source;

                if (!o.TypeOf(typeof(TInjection), typeof(TInfusion), typeof(TAbsorption))) {
                    if (input == null) return null;
                    if (!input.TypeOf(typeof(TInjection), typeof(TInfusion), typeof(TAbsorption))) return null;
                }
            }

            // Find the k10 for the central compartment
            foreach (var s in model.Links.Where(lnk1 => lnk1.source.Name == C01.Name)) {
                dynamic obj = s.target;
                string name = obj.Name;

                if (obj.TypeOf(typeof(TElimination), typeof(TTransport), typeof(TSink))) {
                    double k = 0;
                    // Eliminations keep their rate in k, while transports and sinks keep it in
                    // kxy.
                    if (obj.TypeOf(typeof(TElimination))) k = obj.k.Value; else k = obj.kxy.Value;
                    polySeq.k10 += k;
                    // Outputs whose names start with R in any case add to kelr and all others add
                    // to kelm, and both also add to k10. For example, outputs "R1" with 0.1 and
                    // "M" with 0.2 give k10 = 0.3, kelr = 0.1 and kelm = 0.2.
                    if (name.StartsWith("R", StringComparison.InvariantCultureIgnoreCase)) polySeq.kelr += k;
                    else polySeq.kelm += k;
                }
                else if (obj.TypeOf(typeof(TPeripheral), typeof(TDistribution))) {
                    if (obj.TypeOf(typeof(TDistribution))) {
                        // A distribution is followed to the first object it links to, which
                        // becomes the peripheral whose name sets the index, while kxy and kyx are
                        // still read from the distribution itself.
                        TObject dst = model.Links.Where(lnk2 => lnk2.source.Name == name).FirstOrDefault()?.target;
                        if (dst == null) return null;
                        name = dst.Name;
                        comps.Add(dst);
                    } else comps.Add(obj);

                    polySeq.Nc++;
                    // More than four compartments cannot be expressed, so the model is rejected.
                    if (polySeq.Nc > 4) return null;

                    // Only names ending in '2', '3' or '4' set constants. Any other ending still
                    // counts toward Nc, but its outputs add to no rate.
                    char r = name[name.Length - 1];
                    switch (r) {
                        case '2': polySeq.k12 = obj.kxy.Value; polySeq.k21 = obj.kyx.Value; break;
                        case '3': polySeq.k13 = obj.kxy.Value; polySeq.k31 = obj.kyx.Value; break;
                        case '4': polySeq.k14 = obj.kxy.Value; polySeq.k41 = obj.kyx.Value; break;
                    }

                    foreach (var lnk2 in model.Links.Where(lnk3 => lnk3.source.Name == name)) {
                        dynamic tgt = lnk2.target;
                        if (tgt.TypeOf(typeof(TElimination), typeof(TTransport), typeof(TSink))) {
                            double k = 0;
                            if (tgt.TypeOf(typeof(TElimination))) k = tgt.k.Value; else k = tgt.kxy.Value;
                            switch (r) {
                                case '2':
                                    polySeq.k20 += k;
                                    break;
                                case '3': polySeq.k30 += k;
                                    break;
                                case '4': polySeq.k40 += k;
                                    break;
                            }
                        }
                        else if (tgt.TypeOf(true, typeof(TDialysis))) continue;
                        else if (tgt.TypeOf(true, typeof(TVirtualLinked), typeof(TLink), typeof(BEffect), typeof(BTool))) continue; // ignore virtual elimination, links and effect compartments
                        else return null;
                    }
                }
                else if (obj.TypeOf(true, typeof(TDialysis))) continue;
                else if (obj.TypeOf(true, typeof(TVirtualLinked), typeof(TLink), typeof(BEffect), typeof(BTool))) continue;
                else return null;
            }
            // With no output from the central compartment there is no elimination, so no equation
            // is built.
            if (polySeq.k10 == 0) return null;

            // A failing UpdateModel yields null rather than an exception.
            try {
                polySeq.UpdateModel();
            }
            catch {
                return null;
            }
            return polySeq;
        }

        /// <summary>
        /// Make a roa 
        /// </summary>
        /// <param name="polySeq">the polyexp to use</param>
        /// <param name="obj">class model object</param>
        public static void MakePolyRoa(PolyExp polySeq, dynamic obj) {
            // Objects of any other type leave Roa unchanged and only copy it into LRoa.
            if (obj.TypeOf(typeof(TInjection))) polySeq.Roa = ERoa.IN;
            else if (obj.TypeOf(false, typeof(TInfusion))) polySeq.Roa = ERoa.IF;
            else if (obj.TypeOf(false, typeof(TAbsorption))) {
                polySeq.Roa = ERoa.EV;
                polySeq.F = obj.F.Value;
                polySeq.t0 = obj.t0.Value;
                polySeq.ka = obj.k.Value;
            }
            polySeq.LRoa = polySeq.Roa;
            // Exceptions are swallowed, so the fields set above remain even if the update fails.
            try {
                polySeq.UpdateModel();
            }
            catch {
            }
        }

        /// <summary>
        /// What clearance and volume of compartment n (the first compartment whose name ends in n)
        /// depend on: the scaler and covariate symbols of the parameters of the outputs leaving it
        /// (cls) and of its own volume (vds), by full name, comma separated.
        /// </summary>
        public static void Dependencies(TModel model, out string cls, out string vds, int n) {
            cls = vds = "";
            // The match is on the name suffix, so n = 1 also matches a name such as "C11". The
            // first match in dictionary order wins.
            var comp = model.Objects.Values.FirstOrDefault(obj => obj is TCompartment && obj.Name.EndsWith(n.ToString())) as TCompartment;
            if (comp == null) return;
            // For each parameter, its scaler and covariate symbols are taken, nulls are dropped,
            // and the distinct full names are joined with ", ".
            Func<IEnumerable<TParameter>, string> deps = parms => string.Join(", ", parms
                .SelectMany(p => new TSymbol[] { p.ScalerSymbol, p.CovarSymbol }).Where(s => s != null).Select(s => s.FullName).Distinct());
            // Only outputs linked from this exact compartment object count, and only their
            // TParameter symbols are used.
            cls = deps(model.Links.Where(lnk => lnk.source == comp && lnk.target is BOutput).SelectMany(lnk => lnk.target.Symbols.Values.OfType<TParameter>()));
            vds = deps(new[] { comp.V });
        }
    }
}
