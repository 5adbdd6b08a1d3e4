/*
 * Reads the school's assessment aspects from the "Aspects" collection of the
 * "xod.1.AssessmentTables" call and turns each record into an Aspect. Instance returns one shared
 * gateway, and _Has answers true alongside the _Extract override. Records without a usable Name
 * are dropped. Optional fields are copied only when present and not JSON null, and the aspect type
 * text is mapped onto the AspecType enum.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using FrogExtractorLibrary.Settings;
using Newtonsoft.Json.Linq;

namespace PelteBexExtractorLibrary.Gateways.Assessment
{
    public class AspectsGateway : FrogExtractorLibrary.Gateways.Assessment.AspectsGateway
    {
        private static AspectsGateway instance;

        private Controller controller;

        private AspectsGateway(Controller controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Built on the first call with that call's controller; each later call returns the same
        /// object, whatever controller it passes.
        /// </summary>
        public static AspectsGateway Instance(Controller controller)
        {
            if (instance == null)
            {
                instance = new AspectsGateway(controller);
            }
            return instance;
        }

        protected override bool _Has()
        {
            return true;
        }

        /// <summary>
        /// Each pass of the loop builds a fresh Aspect, so no two list entries share an object. A
        /// call that yields no child records gives an empty list.
        /// </summary>
        protected override List<FrogExtractorLibrary.Data.Assessment.Aspect> _Extract(School school)
        {
            List<FrogExtractorLibrary.Data.Assessment.Aspect> aspects = new List<FrogExtractorLibrary.Data.Assessment.Aspect>();
            FrogExtractorLibrary.Data.Assessment.Aspect aspect = new FrogExtractorLibrary.Data.Assessment.Aspect();

            NameValueCollection parameters;

            parameters = new NameValueCollection();
            var aspectsJson = Controller.Instance.ApiCallNew(school, "xod.1.AssessmentTables", parameters, "Aspects");

            foreach (var aspectObj in aspectsJson.Children())
            {
                aspect = new FrogExtractorLibrary.Data.Assessment.Aspect();

                aspect.Id = (string)aspectObj["Id"];

                // A record counts only if Name is present and not JSON null. Otherwise it is
                // skipped entirely, even when it has an Id, a description or a type.
                if ((aspectObj["Name"] != null) &&
                   (aspectObj["Name"].Type != JTokenType.Null))
                {
                    aspect.Name = (string)aspectObj["Name"];

                    if ((aspectObj["Description"] != null) &&
                    (aspectObj["Description"].Type != JTokenType.Null))
                        aspect.Description = (string)aspectObj["Description"];

                    if ((aspectObj["GradeSetId"] != null) &&
                    (aspectObj["GradeSetId"].Type != JTokenType.Null))
                        aspect.GradesetId = (string)aspectObj["GradeSetId"];

                    if ((aspectObj["AspectType"] != null) &&
                            (aspectObj["AspectType"].Type != JTokenType.Null))
                        switch (((string)aspectObj["AspectType"]).ToUpper())
                        {
                            case "AGE":
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Age;
                                break;
                            case "COMMENT":
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Comment;
                                break;
                            case "DECIMAL":
                            case "DOUBLE":
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Decimal;
                                break;
                            case "GRADE":
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Grade;
                                break;
                            case "INTEGER":
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Integer;
                                break;
                            default:
                                aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Unknown;
                                break;
                        }
                    else
                        aspect.AspectType = FrogExtractorLibrary.Data.Assessment.AspecType.Unknown;


                    aspects.Add(aspect);
                }
            }


            return aspects;
        }
    }
}
