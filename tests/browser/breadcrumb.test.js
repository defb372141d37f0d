const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { launch, open, assertNoErrors, children } = require('./browser');

let browser;
before(async () => { browser = await launch(); });
after(() => browser.close());

const arrows = '#link .ajax__breadcrumb_arrow';
const listed = page => page.locator('li:visible').allTextContents();

// GetChildren's count is random, so the cases that choose a child look for a key that has some.
// The key, and so its children's texts, hold characters that HTML must encode.
async function keyWithChildren() {
    for (let i = 0; ; i++) {
        const key = 'R&D < ' + Date.now() + '_' + i;
        const items = await children(key);
        if (items.length > 0) return { key, items };
    }
}

// Clicks an arrow and gives the texts listed once the web service has answered.
async function openList(page, arrow) {
    await Promise.all([page.waitForResponse(response => response.url().endsWith('/GetChildren')), arrow.click()]);
    await page.waitForTimeout(200);
    return listed(page);
}

// Opens the caller page on a root whose children exist, with the root's list open.
async function openRootList(query) {
    const { key, items } = await keyWithChildren();
    const page = await open(browser, '/tests/BreadCrumb.aspx?' + query + '&key=' + encodeURIComponent(key));
    await openList(page, page.locator(arrows).first());
    return { page, items };
}

// The levels after which an arrow stands.
const arrowLevels = page => page.$$eval(arrows, found => found.map(arrow => arrow.previousSibling.textContent));

test('Default.aspx: the arrow after a level lists its children, and a choice becomes the next level', async () => {
    const page = await open(browser, '/Default.aspx');
    assert.strictEqual(await page.textContent('#nGUPathLink'), 'Root > Second');
    assert.strictEqual(await page.locator('#nGUPathLink .ajax__breadcrumb_arrow').count(), 2);
    const rootChildren = await children('1');

    const listedChildren = await openList(page, page.locator('#nGUPathLink .ajax__breadcrumb_arrow').first());

    assert.deepStrictEqual(listedChildren, rootChildren.map(item => item.First));
    if (rootChildren.length > 0) {
        const chosen = rootChildren[Math.min(3, rootChildren.length - 1)];
        await page.click('li:visible >> text="' + chosen.First + '"');
        assert.strictEqual(await page.textContent('#nGUPathLink'), 'Root > ' + chosen.First);
        const grandChildren = (await children(chosen.Second)).map(item => item.First);
        assert.deepStrictEqual(await openList(page, page.locator('#nGUPathLink .ajax__breadcrumb_arrow').nth(1)), grandChildren);

        const [postBack] = await Promise.all([
            page.waitForResponse(response => response.request().method() === 'POST'),
            page.click('#nGUPathLink', { position: { x: 3, y: 5 } })
        ]);
        assert.match(await postBack.text(), new RegExp('>Root (>|&gt;) ' + chosen.First + '</a>'));
    }
    assertNoErrors(page);
});

test('ReadOnly shows no arrows, and MinSelectableLevel 2 none after Root', async () => {
    const readOnly = await open(browser, '/tests/BreadCrumb.aspx?readonly=1');
    assert.strictEqual(await readOnly.textContent('#link'), 'Root > Second');
    assert.deepStrictEqual(await arrowLevels(readOnly), []);
    assertNoErrors(readOnly);

    const minLevel = await open(browser, '/tests/BreadCrumb.aspx?min=2');
    assert.deepStrictEqual(await arrowLevels(minLevel), ['Second']);
    assertNoErrors(minLevel);
});

test('AutoPostBackOnItemSelected posts the choice back and the server renders the new path', async () => {
    const { page, items } = await openRootList('autopost=1');

    const [postBack] = await Promise.all([
        page.waitForResponse(response => response.request().method() === 'POST'),
        page.locator('li:visible').first().click()
    ]);

    const encoded = items[0].First.replace(/&/g, '&amp;').replace(/</g, '&lt;');
    assert.match(await postBack.text(), new RegExp('>Root (>|&gt;) ' + encoded + '</a>'));
    await page.waitForLoadState();
    assert.strictEqual(await page.textContent('#link'), 'Root > ' + items[0].First);
    assertNoErrors(page);
});

test('OnClientItemSelected gets the chosen text and value', async () => {
    const { page, items } = await openRootList('handler=1');

    await page.locator('li:visible').last().click();

    const last = items[items.length - 1];
    assert.deepStrictEqual(await page.evaluate(() => window.selectedItem), { text: last.First, value: last.Second });
    assert.strictEqual(await page.textContent('#link'), 'Root > ' + last.First);
    assert.ok(!(await page.isVisible('li')));
    assertNoErrors(page);
});
