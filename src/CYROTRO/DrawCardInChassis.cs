/*
 * Places a selected card device into a slot of a chassis drawn in Visio. The constructor reads the
 * card's slot count from a parameters database and parses the chassis layout from its Description.
 * It then deletes earlier drawings of the card and reads the chassis dimensions from a
 * manufacturer database. Next it finds the chassis frame's corner, draws a labelled rectangle
 * sized to the card, groups it and stores the card info on the group. Finally, UpdateCables
 * rewrites the card's location in cable and marker shapes, and matching device shapes on the page
 * receive the updated info. CreateText shrinks the font until the estimated text length fits.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.Interop.Visio;
using static GALRIRIO_Revit.DrawChassis;
using CYROTRO.Additional;

namespace CYROTRO {
    internal class DrawCardInChassis {
        private GalririoItem frameAviItem;
        private short selRow;
        private short selSlot;
        /// <summary>
        /// Returns the first shape on the active page whose device info has Type "Chassis" and the
        /// given Sysname. Shapes whose info can't be read are skipped, and null is returned when
        /// nothing matches.
        /// </summary>
        private Shape GetChassisShape(string frameName, Application app) {
            Shape result = null;
            foreach (Shape shape in app.ActivePage.Shapes) {
                try {
                    GalririoItem deviceInfo = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(shape);
                    if (deviceInfo.Type == "Chassis" && deviceInfo.Sysname == frameName) {
                        result = shape;
                        break;
                    }
                } catch { }
            }
            return result;
        }
        /// <summary>
        /// Treats the largest-area 2-D subshape of the chassis group as the frame, ignoring any
        /// subshape whose text equals the chassis name. Returns that frame's upper-left corner, or
        /// null when the shape is not a group or no subshape qualifies.
        /// </summary>
        private PointD GetTopLine(Shape chassisShape, string chassisName) {
            Shape frame = null;
            double maxArea = double.MinValue;
            if (chassisShape.Type == (short)VisShapeTypes.visTypeGroup && chassisShape.Shapes.Count > 0) {
                foreach (Shape shape in chassisShape.Shapes) {
                    try {
                        // OneD == 0 leaves out lines and connectors. A subshape whose cells fail
                        // to read is ignored.
                        if (shape.OneD == 0) {
                            double width = shape.CellsU["Width"].ResultIU;
                            double height = shape.CellsU["Height"].ResultIU;
                            double area = width * height;
                            if (area > maxArea && shape.Text != chassisName) {
                                maxArea = area;
                                frame = shape;
                            }
                        }
                    } catch { }
                }
            }
            if (frame != null) {
                double pinX = frame.CellsU["PinX"].ResultIU;
                double pinY = frame.CellsU["PinY"].ResultIU;
                double frameWidth = frame.CellsU["Width"].ResultIU;
                double frameHeight = frame.CellsU["Height"].ResultIU;
                // Example: PinX 5 and Width 4 give left 3; PinY 6 and Height 2 give top 7.
                double frameLeft = pinX - frameWidth / 2.0;
                double frameTop = pinY + frameHeight / 2.0;
                return new PointD(frameLeft, frameTop);
            }
            return null;
        }
        /// <summary>
        /// Uses the same frame choice as GetTopLine but returns the lower-left corner; PinY 6 and
        /// Height 2 give bottom 5.
        /// </summary>
        private PointD GetBottomLine(Shape chassisShape, string chassisName) {
            Shape frame = null;
            double maxArea = double.MinValue;
            if (chassisShape.Type == (short)VisShapeTypes.visTypeGroup && chassisShape.Shapes.Count > 0) {
                foreach (Shape shape in chassisShape.Shapes) {
                    try {
                        if (shape.OneD == 0) {
                            double width = shape.CellsU["Width"].ResultIU;
                            double height = shape.CellsU["Height"].ResultIU;
                            double area = width * height;
                            if (area > maxArea && shape.Text != chassisName) {
                                maxArea = area;
                                frame = shape;
                            }
                        }
                    } catch { }
                }
            }
            if (frame != null) {
                double pinX = frame.CellsU["PinX"].ResultIU;
                double pinY = frame.CellsU["PinY"].ResultIU;
                double frameWidth = frame.CellsU["Width"].ResultIU;
                double frameHeight = frame.CellsU["Height"].ResultIU;
                double frameLeft = pinX - frameWidth / 2.0;
                double frameBottom = pinY - frameHeight / 2.0;
                return new PointD(frameLeft, frameBottom);
            }
            return null;
        }
        private List<GalririoItem> chassis = new List<GalririoItem>();
        /// <summary>
        /// The parameter chassis, not the field of the same name, is used throughout. Any exception
        /// not handled inside ends in the message box at the bottom, and nothing after the failing
        /// step is drawn.
        /// </summary>
        public DrawCardInChassis(GalririoItem chassis, Application app, short row, short slot) {
            try {
                Selection selection = app.ActiveWindow.Selection;
                var selShapes = new List<Shape>();
                Shape selectedShape = selection.PrimaryItem;
                // Only a primary selection whose Data1 contains "Device" is processed; anything
                // else returns silently.
                if (selectedShape.Data1.Contains("Device")) {
                    GalririoItem cardInfo = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(selectedShape);
                    double slots;
                    try {
                        string number = QueryValue("Data Source=C:\\Users\\Public\\SharedLibrary\\Parameters.sqlite3;Version=3", "SELECT D.value FROM Devices as D,Parameters as P where upper(manufacturer) = @manufacturer AND upper(model) = @model and D.parameter=P.id and P.parameter = 'Slot'", cardInfo.Manufacturer.ToUpper(), cardInfo.Model.ToUpper());
                        slots = Convert.ToDouble(number);
                        if (slots == 0.0) {
                            System.Windows.MessageBox.Show("The value 'Slot' for " + cardInfo.Manufacturer + " " + cardInfo.Model + " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                            return;
                        }
                    } catch (System.Exception) {
                        System.Windows.MessageBox.Show("The value 'Slot' for " + cardInfo.Manufacturer + " " + cardInfo.Model + " doesn't exist in your database!\nUse Parameter 'Slot' in GALRIRIO Database Manager.");
                        return;
                    }
                    // Example: "2x10|V" gives 2 rows of 10 slots each, 20 slots in all, with
                    // direction V. "2x10" matches with an empty direction, and the else branch
                    // handles it. A non-matching Description skips drawing entirely.
                    Match match = Regex.Match(chassis.Description, "^(?<rows>\\d+)x(?<slots>\\d+)(?:\\|(?<direction>[HV]))?$");
                    if (match.Success) {
                        int chassisRows = int.Parse(match.Groups["rows"].Value);
                        int slotsPerRow = int.Parse(match.Groups["slots"].Value);
                        int chassisSlots = chassisRows * slotsPerRow;
                        string direction = match.Groups["direction"].Value;
                        if (cardInfo.Type == "Device") {
                            // The location later passed to UpdateCables is the card's stored
                            // Location, read before newLocation overwrites it.
                            string oldLocation = DeleteExistingCards(cardInfo, app);
                            oldLocation = cardInfo.Location;
                            // SQL concatenation joins Width, Height and Depth with '?' so one
                            // scalar carries all three. An empty result leaves too few parts, and
                            // the indexing throws into the outer catch.
                            string dimensions = QueryValue("Data Source=" + _addressOfBases + "\\" + chassis.Manufacturer + ".xml;Version=3", "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model", chassis.Manufacturer.ToUpper(), chassis.Model.ToUpper());
                            string[] dimensionParts = dimensions.Split('?');
                            double totalChassisWidthInch = XmlConvert.ToDouble(dimensionParts[0]);
                            double totalChassisHeightInch = XmlConvert.ToDouble(dimensionParts[1]);
                            double chassisDepth = XmlConvert.ToDouble(dimensionParts[2]) / 10.0;
                            Shape chassisShape = GetChassisShape(chassis.Sysname, app);
                            double left;
                            double top;
                            double right;
                            double bottom;
                            // Bounding-box coordinates are offset by the frame corner from
                            // GetTopLine to get the first slot's corner.
                            chassisShape.BoundingBox((short)VisBoundingBoxArgs.visBBoxUprightWH, out left, out top, out right, out bottom);
                            PointD topLine = GetTopLine(chassisShape, chassis.Sysname);
                            PointD bottomLine = GetBottomLine(chassisShape, chassis.Sysname);
                            PointD baseForText = topLine;
                            string newLocation;
                            // For V, slots run left to right within a row and rows stack downward.
                            // Example: width 482.6 over 10 slots gives 48.26, which is about 0.158
                            // after MmToFoot. The card rectangle spans slots × that width and one
                            // row height.
                            if (direction == "V") {
                                double slotWidthMm = MmToFoot(totalChassisWidthInch / slotsPerRow);
                                double slotHeightMm = MmToFoot(totalChassisHeightInch / chassisRows);
                                PointD baseSlotPoint = new PointD(left + baseForText.X + (slot - 1) * slotWidthMm, top + baseForText.Y - slotHeightMm * (row - 1));
                                PointD p2Text = new PointD(baseSlotPoint.X, baseSlotPoint.Y - slotHeightMm);
                                PointD p3Text = new PointD(baseSlotPoint.X + slotWidthMm * slots, baseSlotPoint.Y - slotHeightMm);
                                PointD p4Text = new PointD(baseSlotPoint.X + slotWidthMm * slots, baseSlotPoint.Y);
                                selShapes.Add(CreateText(baseSlotPoint, p2Text, p3Text, p4Text, cardInfo.Sysname, direction, app));
                            } else {
                                double slotWidthMm = MmToFoot(totalChassisWidthInch / chassisRows);
                                double slotHeightMm = MmToFoot(totalChassisHeightInch / slotsPerRow);
                                PointD baseSlotPoint = new PointD(left + topLine.X + (row - 1) * slotWidthMm, top + baseForText.Y - (slot - 1) * slotHeightMm);
                                PointD p2Text = new PointD(baseSlotPoint.X, baseSlotPoint.Y - slotHeightMm * slots);
                                PointD p3Text = new PointD(baseSlotPoint.X + slotWidthMm, baseSlotPoint.Y - slotHeightMm * slots);
                                PointD p4Text = new PointD(baseSlotPoint.X + slotWidthMm, baseSlotPoint.Y);
                                selShapes.Add(CreateText(baseSlotPoint, p2Text, p3Text, p4Text, cardInfo.Sysname, direction, app));
                            }
                            // newLocation has the form "<chassis sysname>, Row r, Slot s". It is
                            // stored on cardInfo before the group is tagged, so the group carries
                            // the new location.
                            newLocation = $"{chassis.Sysname}, Row {row}, Slot {slot}";
                            cardInfo.Location = newLocation;
                            // The drawn shapes are selected alone and grouped. SetDeviceInfo tags
                            // the group as "CardInChassis", and DeleteExistingCards can find it on
                            // the next placement.
                            Selection groupSelection = app.ActiveWindow.Selection;
                            groupSelection.DeselectAll();
                            foreach (Shape item in selShapes) {
                                groupSelection.Select(item, (short)VisSelectArgs.visSelect);
                            }
                            Shape groupShape = groupSelection.Group();
                            AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(groupShape, cardInfo, "CardInChassis", "Not Rack");
                            UpdateCables(app, cardInfo.Sysname, oldLocation, newLocation, "Not Rack");
                        }
                        // Pushes the updated cardInfo, including the new Location, to every
                        // "Device" shape on the page with the same Sysname. Each shape keeps its
                        // own Type and Rack, and unreadable shapes are skipped.
                        foreach (Shape shape in app.ActivePage.Shapes) {
                            try {
                                GalririoItem deviceInfo = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(shape);
                                if (deviceInfo.Sysname == cardInfo.Sysname && deviceInfo.Type == "Device") {
                                    AvicadItemsViewModel.GalririoItemsMethods.SetDeviceInfo(shape, cardInfo, deviceInfo.Type, deviceInfo.Rack);
                                }
                            } catch (System.Exception) { }
                        }
                    }
                }
            } catch (System.Exception ex) {
                System.Windows.MessageBox.Show(ex.Message + "\nPossibly you have chosen the entity with the wrong type", "Information");
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a string. Convert.ToString maps a null or
        /// DBNull scalar to an empty string, which the callers' parsing then rejects.
        /// </summary>
        private static string QueryValue(string connectionString, string query, string manufacturer, string model) {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString)) {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(query, connection)) {
                    command.Parameters.AddWithValue("@manufacturer", manufacturer);
                    command.Parameters.AddWithValue("@model", model);
                    return Convert.ToString(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Pages come from the whole document when MultipageProject is set, otherwise only the
        /// active page. Each shape kind below has its location field for cardName rewritten to
        /// newLocation.
        /// </summary>
        public static void UpdateCables(Application _app, string cardName, string oldLocation, string newLocation, string aviType) {
            var pages = new List<Page>();
            if (CYROTRO.Properties.Settings.Default.MultipageProject) {
                foreach (Page page in _app.ActiveDocument.Pages) {
                    pages.Add(page);
                }
            } else {
                pages.Add(_app.ActivePage);
            }
            foreach (Page page in pages) {
                foreach (Shape shape in page.Shapes) {
                    if (shape.Data1 == "Cable" || shape.Data1 == "Feather" || shape.Data1 == "Arrow" ||
                        shape.Data1 == "Hexagon" || shape.Data1 == "Rectangle") {
                        // Data2 and Data3 are '|' lists whose field 0 is a sysname. Only field 4
                        // is replaced, and fields 0–3 and 5 are kept. Any fields past the sixth
                        // are dropped, and a string with fewer than six fields throws from
                        // ElementAt.
                        if (shape.Data2.Split('|').ElementAt(0) == cardName) {
                            string field0 = shape.Data2.Split('|').ElementAt(0);
                            string field1 = shape.Data2.Split('|').ElementAt(1);
                            string field2 = shape.Data2.Split('|').ElementAt(2);
                            string field3 = shape.Data2.Split('|').ElementAt(3);
                            string locationField = newLocation;
                            string field5 = shape.Data2.Split('|').ElementAt(5);
                            string header = $"{field0}|{field1}|{field2}|{field3}|{locationField}|{field5}";
                            shape.Data2 = header;
                        }
                        if (shape.Data3.Split('|').ElementAt(0) == cardName) {
                            string field0 = shape.Data3.Split('|').ElementAt(0);
                            string field1 = shape.Data3.Split('|').ElementAt(1);
                            string field2 = shape.Data3.Split('|').ElementAt(2);
                            string field3 = shape.Data3.Split('|').ElementAt(3);
                            string locationField = newLocation;
                            string field5 = shape.Data3.Split('|').ElementAt(5);
                            string header = $"{field0}|{field1}|{field2}|{field3}|{locationField}|{field5}";
                            shape.Data3 = header;
                        }
                    }
                    // Connectors and "FeatherArrowInfo" shapes are parsed into a GalririoCable.
                    // The matching In or Out location is set, and Data1 is rebuilt as thirteen
                    // "||"-separated fields. A shape that fails to parse is skipped through
                    // continue.
                    if (shape.NameU.Contains("Dynamic connector")) {
                        try {
                            GalririoCable item = new GalririoCable(shape);
                            if (item.SysnameIn == cardName) {
                                item.LocationIn = newLocation;
                            }
                            if (item.SysnameOut == cardName) {
                                item.LocationOut = newLocation;
                            }
                            shape.Data1 = $"{item.CableNumber}||{item.SysnameOut}||{item.ConnectorOut}||{item.DescriptionOut}||{item.ModelOut}||{item.LocationOut}||{item.SysnameIn}||{item.ConnectorIn}||{item.DescriptionIn}||{item.ModelIn}||{item.LocationIn}||{item.CableType}||{item.CableLength}";
                        } catch (System.Exception) { continue; }
                    }
                    if (shape.Data2 == "FeatherArrowInfo") {
                        try {
                            GalririoCable item = new GalririoCable(shape);
                            if (item.SysnameIn == cardName) {
                                item.LocationIn = newLocation;
                            }
                            if (item.SysnameOut == cardName) {
                                item.LocationOut = newLocation;
                            }
                            shape.Data1 = $"{item.CableNumber}||{item.SysnameOut}||{item.ConnectorOut}||{item.DescriptionOut}||{item.ModelOut}||{item.LocationOut}||{item.SysnameIn}||{item.ConnectorIn}||{item.DescriptionIn}||{item.ModelIn}||{item.LocationIn}||{item.CableType}||{item.CableLength}";
                        } catch (System.Exception) { continue; }
                    }
                }
            }
        }
        /// <summary>
        /// Takes the first run of digits and dots with the invariant culture; for example, "4.5 pt"
        /// gives 4.5. Empty input and input with no number throw.
        /// </summary>
        public static double ParseFontSize(string fontSizeString) {
            if (string.IsNullOrWhiteSpace(fontSizeString)) {
                throw new System.ArgumentException("Font size string is empty or null.");
            }
            Match match = Regex.Match(fontSizeString, @"[\d.]+");
            if (!match.Success) {
                throw new System.FormatException("Could not extract numeric font size value.");
            }
            return double.Parse(match.Value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Counts 0.35 mm per point per character, so a 10-character name at 8 pt gives 28 mm. Null
        /// or empty text gives 0.
        /// </summary>
        public static double EstimateTextWidthMm(string text, double fontSizePt) {
            if (string.IsNullOrEmpty(text)) return 0.0;
            int characterCount = text.Length;
            double textWidthMm = fontSizePt * 0.35 * characterCount;
            return textWidthMm;
        }
        /// <summary>
        /// Draws the card rectangle between p1 and p3 and labels it with the card name. In V, the
        /// text is turned vertical and measured along the height.
        /// </summary>
        private Shape CreateText(PointD p1, PointD p2, PointD p3, PointD p4, string cardName, string config, Application app) {
            Shape shape = app.ActivePage.DrawRectangle(p1.X, p1.Y, p3.X, p3.Y);
            shape.Text = cardName;
            double width = Math.Abs(p3.X - p1.X);
            double height = Math.Abs(p3.Y - p1.Y);
            bool vertical = config == "V";
            shape.CellsU["TextDirection"].ResultIU = vertical ? 1 : 0;
            double maxFontSize = 8.0;
            double minFontSize = 1.0;
            double step = 0.5;
            double textLength = vertical ? height : width;
            double textThickness = vertical ? width : height;
            // Steps from 8 pt down to 1 pt by 0.5 and stops at the first size that fits. Example:
            // a 10-character name at 8 pt estimates 0.85 × 28 = 23.8 mm, or 0.937 in, which is too
            // long for 0.5. At 4 pt it estimates 11.9 mm, or 0.468 in, and stops. If nothing fits,
            // the loop ends at 1 pt.
            for (double i = maxFontSize; i >= minFontSize; i -= step) {
                shape.CellsU["Char.Size"].FormulaU = i.ToString(CultureInfo.InvariantCulture) + " pt";
                _ = shape.CellsU["Height"].ResultIU;
                double fontSize = ParseFontSize(shape.CellsU["Char.Size"].Formula);
                double estimatedWidth = 0.85 * EstimateTextWidthMm(cardName, fontSize);
                // Dividing by 25.4 turns the millimetre estimate into inches before comparing it
                // with the rectangle side.
                if (estimatedWidth / 25.4 <= textLength) {
                    break;
                }
            }
            return shape;
        }
        /// <summary>
        /// Deletes every card-in-chassis shape with the card's Sysname and returns the Location of
        /// the last one found. Returns an empty string when none exists.
        /// </summary>
        public static string DeleteExistingCards(GalririoItem avi, Application app) {
            string result = string.Empty;
            List<Shape> cards = AvicadItemsViewModel.GalririoItemsMethods.GetCardsInChassis(app);
            List<Shape> cardsToDelete = new List<Shape>();
            foreach (Shape item in cards) {
                GalririoItem deviceInfo = AvicadItemsViewModel.GalririoItemsMethods.GetDeviceInfo(item);
                if (deviceInfo.Sysname == avi.Sysname) {
                    cardsToDelete.Add(item);
                    result = deviceInfo.Location;
                }
            }
            foreach (Shape card in cardsToDelete) {
                card.Delete();
            }
            return result;
        }
        /// <summary>
        /// Divides by 304.8 mm per foot, so 482.6 gives about 1.583.
        /// </summary>
        private static double MmToFoot(double length) {
            return length / 304.79999999999995;
        }
        public static double FeetToMillimeters(double feet) {
            return feet * 304.8;
        }
        private static string _addressOfBases = "C:\\Users\\Public\\SharedLibrary";
        public Shape CreateLine(PointD p1, PointD p2, Application app) {
            Shape shape = app.ActivePage.DrawLine(p1.X, p1.Y, p2.X, p2.Y);
            return shape;
        }
        /// <summary>
        /// Draws a borderless, unfilled label showing the 1-based number row + 1 in 8 pt black
        /// text. In V, the labels stack upward to the left of P1; otherwise they step right along
        /// the line one slot height below P1.
        /// </summary>
        private Shape CreateText(double frameheight, double framewidth, int row, string slot_arrangement, PointD P1, Application app, double slotWidth, double slotHeight) {
            if (slot_arrangement == "V") {
                Shape shape = app.ActivePage.DrawRectangle(P1.X, P1.Y + slotHeight * row, P1.X - slotWidth, P1.Y + slotHeight * (row + 1));
                shape.Text = (row + 1).ToString();
                shape.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
                shape.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
                shape.CellsU["Geometry1.NoLine"].FormulaU = "TRUE";
                shape.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
                shape.CellsU["Char.Size"].FormulaU = "8 pt";
                shape.CellsU["Linecolor"].FormulaU = "RGB(255,255,255)";
                return shape;
            }
            Shape shape2 = app.ActivePage.DrawRectangle(P1.X + slotWidth * row, P1.Y - slotHeight, P1.X + slotWidth * (row + 1), P1.Y - slotHeight);
            shape2.Text = (row + 1).ToString();
            shape2.CellsSRC[(short)VisSectionIndices.visSectionCharacter, (short)VisRowIndices.visRowCharacter, (short)VisCellIndices.visCharacterColor].FormulaU = "RGB(0,0,0)";
            shape2.CellsU["Fillforegnd"].FormulaU = "RGB(255, 255, 255)";
            shape2.CellsU["Geometry1.NoLine"].FormulaU = "TRUE";
            shape2.CellsU["Geometry1.NoFill"].FormulaU = "TRUE";
            shape2.CellsU["Char.Size"].FormulaU = "8 pt";
            shape2.CellsU["Linecolor"].FormulaU = "RGB(255,255,255)";
            return shape2;
        }
    }
}
