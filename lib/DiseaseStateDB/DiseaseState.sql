-- DiseaseState.db: patient types, their disease states and each state's affected parameters.
-- Read and edited by 001 DiseaseStateConfigurator, 006 QuickChoice and 011 ModelTransferUtility.
-- Make the database with:  sqlite3 DiseaseState.db < DiseaseState.sql

CREATE TABLE Modules (
    ModuleID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL
);

CREATE TABLE Variables (
    VariableID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ModuleID INTEGER NOT NULL REFERENCES Modules(ModuleID)
);

CREATE TABLE PatientTypes (
    PatientTypeID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    NormalVR3 TEXT,
    ImageSource TEXT,
    Immutable INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE States (
    StateID INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    ImageSource TEXT,
    PatientTypeID INTEGER NOT NULL REFERENCES PatientTypes(PatientTypeID),
    Immutable INTEGER NOT NULL DEFAULT 0,
    PatTypStateID INTEGER
);

CREATE TABLE AffectedParameters (
    AffectedParameterID INTEGER PRIMARY KEY AUTOINCREMENT,
    MildValue REAL,
    ModerateValue REAL,
    SevereValue REAL NOT NULL,
    VariableID INTEGER NOT NULL REFERENCES Variables(VariableID),
    StateID INTEGER NOT NULL REFERENCES States(StateID)
);

INSERT INTO Modules (ModuleID, Name) VALUES (1, '(spont_breath)'), (2, '(lung_model)');

INSERT INTO Variables (Name, ModuleID) VALUES
    ('spont_insp_pressure', 1), ('breathing_rate', 1), ('spont_pause_percent', 1),
    ('spont_exp_pressure', 1), ('insp_rise', 1), ('insp_hold', 1), ('insp_release', 1),
    ('exp_rise', 1), ('exp_hold', 1), ('exp_release', 1),
    ('in_equal_out_parameters', 2), ('one_compartment', 2), ('r_trachea_in', 2),
    ('r_trachea_out', 2), ('c_left_s0_a1', 2), ('c_right_s0_a1', 2), ('r_left_in', 2),
    ('r_right_in', 2), ('r_left_out', 2), ('r_right_out', 2), ('steps_per_change', 2);

-- The shipped types and their Normal states are immutable (Immutable = 1).
INSERT INTO PatientTypes (PatientTypeID, Name, NormalVR3, ImageSource, Immutable) VALUES
    (1, 'Adult', 'Adult_Normal.vr3', 'Images/Picture.png', 1),
    (2, 'Pediatric', 'Pediatric_Normal.vr3', 'Images/Picture.png', 1),
    (3, 'Baby', 'Baby_Normal.vr3', 'Images/Picture.png', 1);

INSERT INTO States (StateID, Name, ImageSource, PatientTypeID, Immutable) VALUES
    (1, 'Normal', 'Images/Picture.png', 1, 1),
    (2, 'Normal', 'Images/Picture.png', 2, 1),
    (3, 'Normal', 'Images/Picture.png', 3, 1);

-- Each Normal state holds its type's normal breathing rate (breaths/min) at every severity.
INSERT INTO AffectedParameters (MildValue, ModerateValue, SevereValue, VariableID, StateID) VALUES
    (12, 12, 12, 2, 1),
    (20, 20, 20, 2, 2),
    (40, 40, 40, 2, 3);
