#!/usr/bin/env python3
"""Rebuilds the blank placeholders in this folder (LightsUp/Content): the game's art, fonts and
audio are missing, so every asset it loads is a plain opaque PNG, a DejaVu Sans font or silence.

Needs python3, fonts-dejavu-core (Debian) and two versions of the dotnet tool dotnet-mgcb:
  dotnet tool install --tool-path /tmp/mgcb    dotnet-mgcb --version 3.8.3       (fonts)
  dotnet tool install --tool-path /tmp/mgcb381 dotnet-mgcb --version 3.8.1.303   (audio: bundles ffmpeg)
Run: python3 make-placeholders.py   (MGCB and MGCB_AUDIO name other tool paths)
"""
import glob, os, shutil, struct, subprocess, tempfile, wave, zlib

HERE = os.path.dirname(os.path.abspath(__file__))
MGCB = os.environ.get("MGCB", "/tmp/mgcb/mgcb")
MGCB_AUDIO = os.environ.get("MGCB_AUDIO", "/tmp/mgcb381/mgcb")

# name: (width, height, colour). Sheets hold every frame their callers' SourceRectangles reach.
TEXTURES = {
    "GameBoardBackground": (480, 800, (24, 32, 48)),     # drawn at (0, 0): the whole screen
    "PowerSource": (120, 800, (200, 170, 40)),           # 2 frames of 60x800 (left, right)
    "SteelCells": (560, 400, (120, 130, 140)),           # 80x80: 7 columns (state) x 5 rows (type)
    "UnknownForeground": (80, 80, (90, 90, 110)),        # fog over one cell
    "Bugs": (320, 640, (60, 160, 60)),                   # 80x80: 4 columns x 8 rows (row 0: eyes)
    "Gifts": (400, 80, (220, 120, 200)),                 # 80x80: 5 columns
    "BombExplosion": (640, 80, (240, 110, 30)),          # 8 frames of 80x80 in a row
    "TopBarBackground": (480, 100, (40, 60, 100)),
    "TopBarForeground": (480, 100, (50, 80, 130)),       # same size and origin as the background
    "GameProgressBar": (480, 20, (80, 200, 80)),         # slides sideways under the foreground
    "Tolerance": (120, 200, (200, 60, 60)),              # 120x50: one row per tolerance 0..3
    "CloudFrame": (140, 90, (70, 70, 90)),               # at BATTERY_POSITION (240, 50)
    "Cloud": (60, 40, (180, 180, 200)),
    "Lightning": (160, 80, (250, 240, 90)),              # 80x80: 2 frames, X = 80 used
    "AimingPoint": (60, 60, (250, 80, 80)),
    "AimingLineV": (4, 640, (250, 120, 120)),            # board height
    "AimingLineH": (400, 4, (250, 120, 120)),            # board width
    "Congratulations": (960, 450, (240, 200, 60)),       # 480x150: combo, chain x 3 tiers
    "Tutorial1": (400, 160, (60, 120, 160)),
    "Tutorial2": (400, 160, (60, 140, 160)),
    "Tutorial3": (400, 160, (60, 160, 160)),
    "TutorialLightning": (400, 160, (60, 160, 120)),
    "TutorialArrow": (60, 60, (255, 255, 255)),
    "EnemyWarning": (80, 80, (230, 40, 40)),
    "EscapeWarning": (400, 60, (230, 80, 40)),
    "PageMask": (480, 800, (10, 10, 10)),
    "ClapperBoard": (960, 500, (30, 30, 30)),            # 480x500: still, clapping
    "LevelUpForeground": (480, 500, (40, 90, 40)),
    "PauseForeground": (480, 500, (40, 40, 90)),
    "GameOverForeground": (480, 500, (90, 40, 40)),
    "Buttons": (960, 600, (100, 100, 160)),              # 480x120: normal, pressed x 5 rows
    "Spark1": (6, 6, (255, 230, 120)), "Spark2": (6, 6, (255, 200, 80)), "Spark3": (6, 6, (255, 170, 40)),
    "Twinkle1": (6, 6, (255, 250, 180)), "Twinkle2": (6, 6, (250, 220, 120)), "Twinkle3": (6, 6, (240, 200, 90)),
    "ElectricTexture1": (32, 6, (180, 220, 255)), "ElectricTexture2": (32, 6, (150, 200, 255)),
    "ElectricTexture3": (32, 6, (210, 235, 255)),        # stretched from node to node
}
SOUND_EFFECTS = ["Burning%d" % i for i in range(1, 8)] + [
    "Thunder", "EscapeWarningSound", "CellRotate", "ConnectionHint", "Bomb", "GiftCollection",
    "Swallow", "ButtonClick", "MonsterBark1"]
PATH_WAVS = ["MonsterBark4", "Feedback"]     # read by path with TitleContainer.OpenStream


def png(path, width, height, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = (b"\0" + bytes(rgb) * width) * height
    with open(path, "wb") as f:
        f.write(b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
                + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))


def silence(path, seconds, rate, channels):
    with wave.open(path, "wb") as w:
        w.setnchannels(channels)
        w.setsampwidth(2)
        w.setframerate(rate)
        w.writeframes(b"\0\0" * channels * int(rate * seconds))


def mgcb(tool, cwd, *args):
    subprocess.run([tool, "/platform:DesktopGL", *args], cwd=cwd, check=True,
                   env=dict(os.environ, DOTNET_ROLL_FORWARD="Major"))


def main():
    os.makedirs(os.path.join(HERE, "Audio"), exist_ok=True)
    for name, (w, h, rgb) in TEXTURES.items():
        png(os.path.join(HERE, name + ".png"), w, h, rgb)
    for name in PATH_WAVS:
        silence(os.path.join(HERE, "Audio", name + ".wav"), 0.2, 11025, 1)

    # dotnet-mgcb 3.8.1.303 converts audio with the ffmpeg it bundles, which needs the run bit.
    for tool in glob.glob(os.path.join(os.path.dirname(MGCB_AUDIO), ".store", "**", "linux", "ff*"), recursive=True):
        os.chmod(tool, 0o755)
    with tempfile.TemporaryDirectory() as tmp:
        os.makedirs(os.path.join(tmp, "Audio"))
        args = ["/outputDir:" + HERE, "/intermediateDir:obj", "/importer:WavImporter",
                "/processor:SoundEffectProcessor", "/processorParam:Quality=Best"]
        for name in SOUND_EFFECTS:
            silence(os.path.join(tmp, "Audio", name + ".wav"), 0.2, 11025, 1)
            args.append("/build:Audio/%s.wav" % name)
        # Song: an .xnb naming MonsterCrisis.ogg beside it (its libvorbis wants stereo here).
        silence(os.path.join(tmp, "Audio", "MonsterCrisis.wav"), 0.5, 22050, 2)
        args += ["/processor:SongProcessor", "/processorParam:Quality=Low", "/build:Audio/MonsterCrisis.wav"]
        mgcb(MGCB_AUDIO, tmp, *args)
    # Song.FromUri plays Ogg Vorbis only under DesktopGL: the .mp3 name the code uses holds Ogg.
    shutil.copyfile(os.path.join(HERE, "Audio", "MonsterCrisis.ogg"), os.path.join(HERE, "Audio", "MonsterCrisisPre.mp3"))

    mgcb(MGCB, HERE, "/@:Fonts.mgcb")
    shutil.rmtree(os.path.join(HERE, "obj"), ignore_errors=True)


if __name__ == "__main__":
    main()
